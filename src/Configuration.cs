/*
 * Holds the database, framework, application and Subversion settings as public fields, filled by
 * matching JSON keys to field names.
 */
namespace AppToolset
{
    public class Configuration
    {
        public string DBName;
        public string DBUser;
        public string DBPass;
        public string DBHost;

        public string FrameworkPath;

        public string AppPath;
        public string AppVersion;
        public string AppClassName;

        public string SVNURL;
        public string SVNBranch;
        public bool SVNIsBranch;
        public bool SVNIsTrunk;

        public string ComposerName;
    }
}
