namespace time.track.logic
{
    /// <summary>
    /// The licensed version: its name, how many devices and users it allows, and the application
    /// it is for.
    /// </summary>
    public class Version
    {

        #region CLASS VARIABLES
        private string _versionName;
        private int _devicesLimit;
        private int _usersLimit;
        private string _appName;
        #endregion

        #region Class Properties

        public string VersionName
        {
            get { return _versionName; }
        }

        public int DevicesLimit
        {
            get { return _devicesLimit; }
        }

        public int UsersLimit
        {
            get { return _usersLimit; }
        }

        public string AppName
        {
            get { return _appName; }
        }

        #endregion

        public Version(string versionName, int devicesLimit, int usersLimit, string appName)
        {
            _versionName = versionName;
            _devicesLimit = devicesLimit;
            _usersLimit = usersLimit;
            _appName = appName;
        }

    }
}
