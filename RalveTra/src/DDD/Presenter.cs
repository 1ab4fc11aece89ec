namespace RalveTra.DDD
{
    /// <summary>
    /// Convert Data to ViewModel.
    /// </summary>
    public interface Presenter<D, M>
    {
        /// <summary>
        /// Convert a D instance to a M instance.
        /// </summary>
        M buildViewModel(D data);
    }
}
