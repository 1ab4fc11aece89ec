namespace RalveTra
{
    /// <summary>
    /// Has no members beyond an empty constructor.
    /// </summary>
    internal class TypeStore
    {
        public TypeStore()
        {
        }
    }
}
