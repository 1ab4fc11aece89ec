/*
 * Contract for one application operation that maps an Input to an Output.
 */
namespace RalveTra.DDD
{
    public interface UseCase<Input, Output>
    {
        Output Execute(Input input);
    }
}
