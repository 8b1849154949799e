/*
 * Builds a fixed catalogue of KnownFolderID values, each pairing a Guid parsed from a string
 * literal with a fixed English label, and exposes it two ways: as named static fields and as one
 * enumerable sequence. The fields are created once, during the class's static initialization, so
 * every caller shares the same instances. GetIDList walks those same fields lazily in declaration
 * order and yields references to the shared objects rather than building new ones. The sequence is
 * written out by hand, so a field added above appears in it only if a matching yield line is also
 * added below.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace Belrabex.Utilities
{
    /// <summary>
    /// A static class with no instances and no writable state of its own. The readonly fields
    /// cannot be reassigned after type initialization, though that alone does not show whether a
    /// KnownFolderID object can change internally.
    /// </summary>
    public static class KnownFolderIds
    {
        /// <summary>
        /// Every field below follows one pattern: a Guid parsed from a braced string of 32 hex
        /// digits, plus a label, both passed to the KnownFolderID constructor. Guid parsing ignores
        /// letter case, so new Guid("{de61d971-5ebc-4f02-a3a9-6c82895e5c04}") equals the same
        /// digits written in capitals, and the mixed casing across these lines has no effect on
        /// equality. A malformed literal would make the Guid constructor throw FormatException
        /// during static initialization. That surfaces as TypeInitializationException on first use
        /// of any member and leaves the class unusable for the rest of the process.
        /// </summary>
        public static readonly KnownFolderID AddNewPrograms   = new KnownFolderID(new Guid("{de61d971-5ebc-4f02-a3a9-6c82895e5c04}"), "Add New Programs");
        /// <summary>
        /// Fields are ordered alphabetically by field name, and GetIDList repeats exactly that
        /// order. This keeps a line-by-line comparison of the two lists simple when an entry is
        /// added or removed.
        /// </summary>
        public static readonly KnownFolderID AdminTools       = new KnownFolderID(new Guid("{724EF170-A42D-4FEF-9F26-B60E846FBA4F}"), "Administrative Tools");
        public static readonly KnownFolderID AppUpdates       = new KnownFolderID(new Guid("{a305ce99-f527-492b-8b1a-7e76fa98d6e4}"), "App Updates");
        /// <summary>
        /// A label is independent of its field name. This entry is reached in code as CDBurning but
        /// carries the text "Burn Area", so any search over labels must use the label text, not the
        /// identifier.
        /// </summary>
        public static readonly KnownFolderID CDBurning        = new KnownFolderID(new Guid("{9E52AB10-F80D-49DF-ACB8-4330F5687855}"), "Burn Area");
        public static readonly KnownFolderID ChangeRemovePrograms = new KnownFolderID(new Guid("{df7266ac-9274-4867-8d55-3bd661de872d}"), "Change and Remove Programs");
        public static readonly KnownFolderID CommonAdminTools = new KnownFolderID(new Guid("{D0384E7D-BAC3-4797-8F14-CBA229B392B5}"), "Common Administrative Tools");
        public static readonly KnownFolderID CommonOEMLinks   = new KnownFolderID(new Guid("{C1BAE2D0-10DF-4334-BEDD-7AA20B227A9D}"), "OEM Links");
        public static readonly KnownFolderID CommonPrograms   = new KnownFolderID(new Guid("{0139D44E-6AFE-49F2-8690-3DAFCAE6FFB8}"), "Common Programs");
        /// <summary>
        /// Nothing checks that labels are unique. This one is "Start Menu", while StartMenu further
        /// down uses "StartMenu"; the two differ only by a space. Code that matches entries on
        /// label text must therefore compare exactly, not loosely.
        /// </summary>
        public static readonly KnownFolderID CommonStartMenu  = new KnownFolderID(new Guid("{A4115719-D62E-491D-AA7C-E74B8BE3B067}"), "Start Menu");
        public static readonly KnownFolderID CommonStartup    = new KnownFolderID(new Guid("{82A5EA35-D9CD-47C5-9629-E15D2F714E6E}"), "Common Startup");
        public static readonly KnownFolderID CommonTemplates  = new KnownFolderID(new Guid("{B94237E7-57AC-4347-9151-B08C6C32D1F7}"), "Common Template");
        public static readonly KnownFolderID ComputerFolder   = new KnownFolderID(new Guid("{0AC0837C-BBF8-452A-850D-79D08E667CA7}"), "Computer");
        public static readonly KnownFolderID ConflictFolder   = new KnownFolderID(new Guid("{4bfefb45-347d-4006-a5be-ac0cb0567192}"), "Conflicts");
        public static readonly KnownFolderID ConnectionsFolder = new KnownFolderID(new Guid("{6F0CD92B-2E97-45D1-88FF-B0D186B8DEDD}"), "Network Connections");
        public static readonly KnownFolderID Contacts         = new KnownFolderID(new Guid("{56784854-C6CB-462B-8169-88E350ACB882}"), "Contacts");
        public static readonly KnownFolderID ControlPanelFolder = new KnownFolderID(new Guid("{82A74AEB-AEB4-465C-A014-D097EE346D63}"), "Control Panel");
        public static readonly KnownFolderID Cookies          = new KnownFolderID(new Guid("{2B0F765D-C0E9-4171-908E-08A611B84FF6}"), "Cookies");
        public static readonly KnownFolderID Desktop          = new KnownFolderID(new Guid("{B4BFCC3A-DB2C-424C-B029-7FE99A87C641}"), "Desktop");
        public static readonly KnownFolderID Documents        = new KnownFolderID(new Guid("{FDD39AD0-238F-46AF-ADB4-6C85480369C7}"), "Documents");
        public static readonly KnownFolderID Downloads        = new KnownFolderID(new Guid("{374DE290-123F-4565-9164-39C4925E467B}"), "Downloads");
        public static readonly KnownFolderID Favorites        = new KnownFolderID(new Guid("{1777F761-68AD-4D8A-87BD-30B759FA33DD}"), "Favorites");
        public static readonly KnownFolderID Fonts            = new KnownFolderID(new Guid("{FD228CB7-AE11-4AE3-864C-16F3910AB8FE}"), "Fonts");
        public static readonly KnownFolderID Games            = new KnownFolderID(new Guid("{CAC52C1A-B53D-4edc-92D7-6B2E8AC19434}"), "Games");
        /// <summary>
        /// Here the field name and label disagree more sharply. GameTasks carries the label
        /// "SavedGames", while the SavedGames field carries "Saved Games". A lookup by label will
        /// find this entry for the first spelling and the other entry for the second.
        /// </summary>
        public static readonly KnownFolderID GameTasks        = new KnownFolderID(new Guid("{054FAE61-4DD8-4787-80B6-090220C4B700}"), "SavedGames");
        public static readonly KnownFolderID History          = new KnownFolderID(new Guid("{D9DC8A3B-B784-432E-A781-5A1130A75963}"), "History");
        public static readonly KnownFolderID InternetCache    = new KnownFolderID(new Guid("{352481E8-33BE-4251-BA85-6007CAEDCF9D}"), "Internet Cache");
        public static readonly KnownFolderID InternetFolder   = new KnownFolderID(new Guid("{4D9F7874-4E0C-4904-967B-40B0D20C3E4B}"), "The Internet");
        public static readonly KnownFolderID Links            = new KnownFolderID(new Guid("{bfb9d5e0-c6a9-404c-b2b2-ae6db6af4968}"), "Links");
        /// <summary>
        /// LocalAppData, LocalAppDataLow and RoamingAppData use labels without spaces, unlike most
        /// neighbouring entries. A label therefore cannot be assumed to be human-formatted text.
        /// </summary>
        public static readonly KnownFolderID LocalAppData     = new KnownFolderID(new Guid("{F1B32785-6FBA-4FCF-9D55-7B8E7F157091}"), "LocalAppData");
        public static readonly KnownFolderID LocalAppDataLow  = new KnownFolderID(new Guid("{A520A1A4-1780-4FF6-BD18-167343C5AF16}"), "LocalAppDataLow");
        public static readonly KnownFolderID LocalizedResourcesDir = new KnownFolderID(new Guid("{2A00375E-224C-49DE-B8D1-440DF7EF3DDC}"), "Resource Direction");
        public static readonly KnownFolderID Music            = new KnownFolderID(new Guid("{4BD8D571-6D19-48D3-BE97-422220080E43}"), "Music");
        public static readonly KnownFolderID NetHood          = new KnownFolderID(new Guid("{C5ABBF53-E17F-4121-8900-86626FC2C973}"), "NetHood");
        public static readonly KnownFolderID NetworkFolder    = new KnownFolderID(new Guid("{D20BEEC4-5CA8-4905-AE3B-BF251EA09B53}"), "Network");
        public static readonly KnownFolderID OriginalImages   = new KnownFolderID(new Guid("{2C36C0AA-5812-4b87-BFD0-4CD0DFB19B39}"), "Original Images");
        public static readonly KnownFolderID PhotoAlbums      = new KnownFolderID(new Guid("{69D2CF90-FC33-4FB7-9A0C-EBB0F0FCB43C}"), "Photo Albums");
        public static readonly KnownFolderID Pictures         = new KnownFolderID(new Guid("{33E28130-4E1E-4676-835A-98395C3BC3BB}"), "Pictures");
        public static readonly KnownFolderID Playlists        = new KnownFolderID(new Guid("{DE92C1C7-837F-4F69-A3BB-86E631204A23}"), "Playlists");
        public static readonly KnownFolderID PrintersFolder   = new KnownFolderID(new Guid("{76FC4E2D-D6AD-4519-A663-37BD56068185}"), "Printers");
        public static readonly KnownFolderID PrintHood        = new KnownFolderID(new Guid("{9274BD8D-CFD1-41C3-B35E-B13F55A758F4}"), "PrintHood");
        public static readonly KnownFolderID Profile          = new KnownFolderID(new Guid("{5E6C858F-0E22-4760-9AFE-EA3317B67173}"), "Profile");
        public static readonly KnownFolderID ProgramData      = new KnownFolderID(new Guid("{62AB5D82-FDC1-4DC3-A9DD-070D1D495D97}"), "ProgramData");
        /// <summary>
        /// The six Program Files entries each carry their own Guid, with labels that differ only by
        /// an x64 or x86 suffix. Nothing in this class chooses between them by process or OS
        /// bitness; picking the variant is left entirely to the caller.
        /// </summary>
        public static readonly KnownFolderID ProgramFiles     = new KnownFolderID(new Guid("{905e63b6-c1bf-494e-b29c-65b732d3d21a}"), "Program Files");
        public static readonly KnownFolderID ProgramFilesCommon = new KnownFolderID(new Guid("{F7F1ED05-9F6D-47A2-AAAE-29D317C6F066}"), "Common Files");
        public static readonly KnownFolderID ProgramFilesCommonX64 = new KnownFolderID(new Guid("{6365D5A7-0F0D-45E5-87F6-0DA56B6A4F7D}"), "Common Files x64");
        public static readonly KnownFolderID ProgramFilesCommonX86 = new KnownFolderID(new Guid("{DE974D24-D9C6-4D3E-BF91-F4455120B917}"), "Common Files x86");
        public static readonly KnownFolderID ProgramFilesX64  = new KnownFolderID(new Guid("{6d809377-6af0-444b-8957-a3773f02200e}"), "Program Files x64");
        public static readonly KnownFolderID ProgramFilesX86  = new KnownFolderID(new Guid("{7C5A40EF-A0FB-4BFC-874A-C0F2E0B9FA8E}"), "Program Files x86");
        public static readonly KnownFolderID Programs         = new KnownFolderID(new Guid("{A77F5D77-2E2B-44C3-A6A2-ABA601054A51}"), "Programs");
        /// <summary>
        /// The Public entries share the label prefix "Public " (apart from Public itself). They are
        /// still independent objects with no link to their per-user counterparts such as Desktop or
        /// Documents.
        /// </summary>
        public static readonly KnownFolderID Public           = new KnownFolderID(new Guid("{DFDF76A2-C82A-4D63-906A-5644AC457385}"), "Public");
        public static readonly KnownFolderID PublicDesktop    = new KnownFolderID(new Guid("{C4AA340D-F20F-4863-AFEF-F87EF2E6BA25}"), "Public Desktop");
        public static readonly KnownFolderID PublicDocuments  = new KnownFolderID(new Guid("{ED4824AF-DCE4-45A8-81E2-FC7965083634}"), "Public Documents");
        public static readonly KnownFolderID PublicDownloads  = new KnownFolderID(new Guid("{3D644C9B-1FB8-4f30-9B45-F670235F79C0}"), "Public Downloads");
        public static readonly KnownFolderID PublicGameTasks  = new KnownFolderID(new Guid("{DEBF2536-E1A8-4c59-B6A2-414586476AEA}"), "Public Games");
        public static readonly KnownFolderID PublicMusic      = new KnownFolderID(new Guid("{3214FAB5-9757-4298-BB61-92A9DEAA44FF}"), "Public Music");
        public static readonly KnownFolderID PublicPictures   = new KnownFolderID(new Guid("{B6EBFB86-6907-413C-9AF7-4FC2ABF07CC5}"), "Public Pictures");
        public static readonly KnownFolderID PublicVideos     = new KnownFolderID(new Guid("{2400183A-6185-49FB-A2D8-4A392A602BA3}"), "Public Videos");
        public static readonly KnownFolderID QuickLaunch      = new KnownFolderID(new Guid("{52a4f021-7b75-48a9-9f6b-4b87a210bc8f}"), "Quick Launch");
        public static readonly KnownFolderID Recent           = new KnownFolderID(new Guid("{AE50C081-EBD2-438A-8655-8A092E34987A}"), "Recent");
        public static readonly KnownFolderID RecycleBinFolder = new KnownFolderID(new Guid("{B7534046-3ECB-4C18-BE4E-64CD4CB7D6AC}"), "Recycle Bin");
        public static readonly KnownFolderID ResourceDir      = new KnownFolderID(new Guid("{8AD10C31-2ADB-4296-A8F7-E4701232C972}"), "Resources");
        public static readonly KnownFolderID RoamingAppData   = new KnownFolderID(new Guid("{3EB685DB-65F9-4CF6-A03A-E3EF65729F3D}"), "RoamingAppData");
        public static readonly KnownFolderID SampleMusic      = new KnownFolderID(new Guid("{B250C668-F57D-4EE1-A63C-290EE7D1AA1F}"), "Sample Music");
        public static readonly KnownFolderID SamplePictures   = new KnownFolderID(new Guid("{C4900540-2379-4C75-844B-64E6FAF8716B}"), "Sample Pictures");
        public static readonly KnownFolderID SamplePlaylists  = new KnownFolderID(new Guid("{15CA69B3-30EE-49C1-ACE1-6B5EC372AFB5}"), "Sample Playlists");
        public static readonly KnownFolderID SampleVideos     = new KnownFolderID(new Guid("{859EAD94-2E85-48AD-A71A-0969CB56A6CD}"), "Sample Videos");
        public static readonly KnownFolderID SavedGames       = new KnownFolderID(new Guid("{4C5C32FF-BB9D-43b0-B5B4-2D72E54EAAA4}"), "Saved Games");
        public static readonly KnownFolderID SavedSearches    = new KnownFolderID(new Guid("{7d49d726-3c21-4f05-99aa-fdc2c9474656}"), "Searches");
        /// <summary>
        /// SEARCH_CSC and SEARCH_MAPI keep upper-case, underscored field names unlike the rest.
        /// Code referring to them must use these exact identifiers.
        /// </summary>
        public static readonly KnownFolderID SEARCH_CSC       = new KnownFolderID(new Guid("{ee32e446-31ca-4aba-814f-a5ebd2fd6d5e}"), "Offline Files");
        public static readonly KnownFolderID SEARCH_MAPI      = new KnownFolderID(new Guid("{98ec0e18-2098-4d44-8644-66979315a281}"), "Microsoft Office Outlook");
        public static readonly KnownFolderID SearchHome       = new KnownFolderID(new Guid("{190337d1-b8ca-4121-a639-6d472d16972a}"), "Search Results");
        public static readonly KnownFolderID SendTo           = new KnownFolderID(new Guid("{8983036C-27C0-404B-8F08-102D10DCFD74}"), "SendTo");
        public static readonly KnownFolderID SidebarDefaultParts = new KnownFolderID(new Guid("{7B396E54-9EC5-4300-BE0A-2482EBAE1A26}"), "Gadgets");
        public static readonly KnownFolderID SidebarParts     = new KnownFolderID(new Guid("{A75D362E-50FC-4fb7-AC2C-A8BEAA314493}"), "SidebarParts");
        public static readonly KnownFolderID StartMenu        = new KnownFolderID(new Guid("{625B53C3-AB48-4EC1-BA1F-A1EF4146FC19}"), "StartMenu");
        public static readonly KnownFolderID Startup          = new KnownFolderID(new Guid("{B97D20BB-F46A-4C97-BA10-5E3608430854}"), "Startup");
        public static readonly KnownFolderID SyncManagerFolder = new KnownFolderID(new Guid("{43668BF8-C14E-49B2-97C9-747784D784B7}"), "Sync Center");
        public static readonly KnownFolderID SyncResultsFolder = new KnownFolderID(new Guid("{289a9a43-be44-4057-a41b-587a76d7e7f9}"), "Sync Results");
        public static readonly KnownFolderID SyncSetupFolder  = new KnownFolderID(new Guid("{0F214138-B1D3-4a90-BBA9-27CBC0C5389A}"), "Sync Setup");
        /// <summary>
        /// This field is named System. Inside this class, simple-name lookup finds the field before
        /// the System namespace, so a qualified name such as System.Guid written here would resolve
        /// against this field and fail to compile. Code in this class relies on the using directive
        /// and writes Guid unqualified.
        /// </summary>
        public static readonly KnownFolderID System           = new KnownFolderID(new Guid("{1AC14E77-02E7-4E5D-B744-2EB1AE5198B7}"), "System32");
        public static readonly KnownFolderID SystemX86        = new KnownFolderID(new Guid("{D65231B0-B2F1-4857-A4CE-A8E7C6EA7D27}"), "SystemX86");
        public static readonly KnownFolderID Templates        = new KnownFolderID(new Guid("{A63293E8-664E-48DB-A079-DF759E0509F7}"), "Template Directrion");
        public static readonly KnownFolderID TreeProperties   = new KnownFolderID(new Guid("{5b3749ad-b49f-49c1-83eb-15370fbd4882}"), "Folder Tree Perperties");
        public static readonly KnownFolderID UserProfiles     = new KnownFolderID(new Guid("{0762D272-C50A-4BB0-A382-697DCD729B80}"), "UserProfiles");
        public static readonly KnownFolderID UsersFiles       = new KnownFolderID(new Guid("{F3CE0F7C-4901-4acc-8648-D5D44B04EF8F}"), "UsersFiles");
        public static readonly KnownFolderID Videos           = new KnownFolderID(new Guid("{18989B1D-99B5-455B-841C-AB7C74E4DDFC}"), "Videos");
        /// <summary>
        /// Last field declared; GetIDList ends with the same entry.
        /// </summary>
        public static readonly KnownFolderID Windows          = new KnownFolderID(new Guid("{F38BF404-1D43-42F2-9305-67DE0B28FC23}"), "Windows");


        /// <summary>
        /// Iterator method: calling it runs no code until enumeration starts, and each foreach
        /// begins a fresh pass from the first yield. The sequence can therefore be enumerated any
        /// number of times and always produces all 87 fields once each, in declaration order.
        /// Reading the fields triggers type initialization if it has not happened yet. Each item is
        /// the object created by new in the matching field initializer, so none is null. For
        /// example, GetIDList().First() is the same reference as AddNewPrograms, and
        /// GetIDList().Count() is 87.
        /// </summary>
        public static IEnumerable<KnownFolderID> GetIDList()
        {
            // This list must stay in step with the field declarations. A field missing here is
            // still reachable by name but never appears in the sequence; a field listed twice
            // would be yielded twice. Nothing detects either case.
            yield return AddNewPrograms;
            yield return AdminTools;
            yield return AppUpdates;
            yield return CDBurning;
            yield return ChangeRemovePrograms;
            yield return CommonAdminTools;
            yield return CommonOEMLinks;
            yield return CommonPrograms;
            yield return CommonStartMenu;
            yield return CommonStartup;
            yield return CommonTemplates;
            yield return ComputerFolder;
            yield return ConflictFolder;
            yield return ConnectionsFolder;
            yield return Contacts;
            yield return ControlPanelFolder;
            yield return Cookies;
            yield return Desktop;
            yield return Documents;
            yield return Downloads;
            yield return Favorites;
            yield return Fonts;
            yield return Games;
            yield return GameTasks;
            yield return History;
            yield return InternetCache;
            yield return InternetFolder;
            yield return Links;
            yield return LocalAppData;
            yield return LocalAppDataLow;
            yield return LocalizedResourcesDir;
            yield return Music;
            yield return NetHood;
            yield return NetworkFolder;
            yield return OriginalImages;
            yield return PhotoAlbums;
            yield return Pictures;
            yield return Playlists;
            yield return PrintersFolder;
            yield return PrintHood;
            yield return Profile;
            yield return ProgramData;
            // The Program Files variants are yielded as separate items in the same order as their
            // fields. A consumer that groups or deduplicates them must do so itself, comparing by
            // whatever KnownFolderID exposes.
            yield return ProgramFiles;
            yield return ProgramFilesCommon;
            yield return ProgramFilesCommonX64;
            yield return ProgramFilesCommonX86;
            yield return ProgramFilesX64;
            yield return ProgramFilesX86;
            yield return Programs;
            yield return Public;
            yield return PublicDesktop;
            yield return PublicDocuments;
            yield return PublicDownloads;
            yield return PublicGameTasks;
            yield return PublicMusic;
            yield return PublicPictures;
            yield return PublicVideos;
            yield return QuickLaunch;
            yield return Recent;
            yield return RecycleBinFolder;
            yield return ResourceDir;
            yield return RoamingAppData;
            yield return SampleMusic;
            yield return SamplePictures;
            yield return SamplePlaylists;
            yield return SampleVideos;
            yield return SavedGames;
            yield return SavedSearches;
            // The upper-case SEARCH_ entries sit here because field order places them between
            // SavedSearches and SearchHome. Changing that order would change the position of every
            // later item.
            yield return SEARCH_CSC;
            yield return SEARCH_MAPI;
            yield return SearchHome;
            yield return SendTo;
            yield return SidebarDefaultParts;
            yield return SidebarParts;
            yield return StartMenu;
            yield return Startup;
            yield return SyncManagerFolder;
            yield return SyncResultsFolder;
            yield return SyncSetupFolder;
            // System here means the field declared above, not the namespace, for the same lookup
            // reason given at its declaration.
            yield return System;
            yield return SystemX86;
            yield return Templates;
            yield return TreeProperties;
            yield return UserProfiles;
            yield return UsersFiles;
            yield return Videos;
            // After this item the iterator completes and MoveNext returns false. No state carries
            // over between enumerations, so a consumer that stops early just disposes the
            // enumerator, with nothing else to release.
            yield return Windows;
        }
    }
}
