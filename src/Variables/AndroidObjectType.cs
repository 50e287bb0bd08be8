/*
 * Two kinds of Android object: a plain object or a context.
 */
namespace Variables
{
    public enum AndroidObjectType
    {
        OBJECT,
        CONTEXT
    }
}
