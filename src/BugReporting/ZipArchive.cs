/*
 * Declares an internal class in the bug-reporting namespace with no members.
 */
namespace RoboCritters.BugReporting
{
    class ZipArchive
    {
    }
}
