/*
 * Declares GenericAPI, a class with no fields or methods.
 */
namespace EvdeVik
{
    public class GenericAPI
    {
    }
}
