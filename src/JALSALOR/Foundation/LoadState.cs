/*
 * Lists the stages of a load: unknown, in progress, succeeded or failed.
 */
namespace JALSALOR.Foundation
{
    public enum LoadState
    {
        Unknown = -1,
        Doing = 0,
        Success = 1,
        Failure = 2
    }
}
