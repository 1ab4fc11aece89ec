namespace RalveTra.DDD
{
    /// <summary>
    /// This is a interface for repository.
    /// </summary>
    public interface Repository<T, ID>
    {
        /// <summary>
        /// Find data from storage by id
        /// </summary>
        /// <returns>item</returns>
        T FindById(ID id);

        /// <summary>
        /// Saves the given item to storage.
        /// </summary>
        void Save(T data);

        /// <summary>
        /// Removes the item with this id from storage.
        /// </summary>
        void DeleteById(ID id);
    }
}
