// Stand-in (stubs/Licence) for the maker's licence service, which is not in the product's files and is not rebuilt:
// CMS.exe asks it to activate the program or its Plus edition. It always refuses, and nothing is ever unlocked.
// Compiled into CMS (025).
namespace VMS.Licence
{
    public static class LicenceService
    {
        /// <summary>
        /// Asks for the activation of an edition ("VMS", "Plus"); always false, with the reason.
        /// </summary>
        public static bool Activate(string edition, out string reason)
        {
            reason = "The licence service is not available: " + edition + " is not activated.";
            return false;
        }
    }
}
