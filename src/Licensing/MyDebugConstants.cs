/*
 * Holds one public, mutable static string used as a placeholder license.
 */
namespace Belrabex.Utilities.Licensing
{
    public class MyDebugConstants
    {
        public static string License = "DEBUG-API-LICENSE-KEY-HERE";
    }
}
