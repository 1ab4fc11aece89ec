/*
 * A public class whose only member is an empty parameterless constructor.
 */
namespace DorriTo
{
    public class DorriTo
    {
        public DorriTo()
        {
        }
    }
}
