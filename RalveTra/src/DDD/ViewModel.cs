namespace RalveTra.DDD
{
    /// <summary>
    /// A standard view model interface for control.
    /// </summary>
    interface ViewModel
    {
        /// <summary>
        /// Writes the edited state back; read-only view models throw NotSupportedException.
        /// </summary>
        void Save();
    }    
}
