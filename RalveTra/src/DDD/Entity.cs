namespace RalveTra.DDD
{
    /// <summary>
    /// This is a entity.
    /// It defined a single method that used to implement to access data.    
    /// </summary>
    public interface Entity<ID>
    {
        /// <summary>
        /// Get id.
        /// </summary>
        /// <returns>Id value</returns>
        ID GetId();
    }
}
