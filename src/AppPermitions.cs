/*
 * Turns three string settings into boolean permission flags, layered on the Version base, which
 * receives the version name, the device and user limits and the app name. The base constructor
 * runs first. The three Load methods then run once each, in order, and each sets its flag only
 * when its string parses to true. Any parse failure is logged and leaves that flag false. The
 * flags are exposed through read-only properties and are never written after construction.
 */
using System;
using time.track.utils.Shared;

namespace time.track.logic
{
    public class AppPermitions : Version
    {

        #region CLASS VARIABLES   
        /// <summary>
        /// All three flags default to false, so a setting that is missing or invalid never grants
        /// the permission.
        /// </summary>
        private bool _reportGO;
        private bool _allRolesAccess;
        private bool _elroro;
        #endregion

        #region Class Properties   
            
        public bool IsElroro
        {
            get { return _elroro; }
        }
       
        public bool IsReportGO
        {
            get { return _reportGO; }
        }

        public bool HasAllRolesAccess
        {
            get { return _allRolesAccess; }
        }

        #endregion

        public AppPermitions(string versionName, string elroro, string reportGO, string allRolesAccess, int devicesLimit, int usersLimit, string appName) : base (versionName, devicesLimit, usersLimit, appName)
        {
            LoadElroroPermitions(elroro);
            LoadReportGOPermitions(reportGO);
            LoadAllRolesAccessPermitions(allRolesAccess);
        }

        /// <summary>
        /// Convert.ToBoolean accepts "true" or "false" in any letter case, with surrounding
        /// whitespace, and returns false for null. Any other text, such as "1" or "yes", throws
        /// FormatException. That exception falls to the general catch, which logs it and keeps the
        /// flag false.
        /// </summary>
        private void LoadElroroPermitions(string elroro)
        {
            try
            {
                if (Convert.ToBoolean(elroro))
                {
                    _elroro = true;
                }
            }
            catch (InvalidCastException e)
            {
                _elroro = false;
                Log.Error("Error AppPermitions (LoadElroroConfigurations)!", e);
            }
            catch (Exception e)
            {
                _elroro = false;
                Log.Error("Error AppPermitions (LoadElroroConfigurations)!", e);
            }
        }

        /// <summary>
        /// Same parsing rules as LoadElroroPermitions: only text that parses as true sets the flag.
        /// </summary>
        private void LoadReportGOPermitions(string reportGO)
        {
            try
            {
                if (Convert.ToBoolean(reportGO))
                {
                    _reportGO = true;
                }             
            }
            catch (InvalidCastException e)
            {
                _reportGO = false;
                Log.Error("Error AppPermitions (LoadReportGOConfigurations)!", e);
            }
            catch (Exception e)
            {
                _reportGO = false;
                Log.Error("Error AppPermitions (LoadReportGOConfigurations)!", e);
            }
        }

        /// <summary>
        /// Same parsing rules again; note that the log text names the method
        /// AllRolesAccessConfigurations.
        /// </summary>
        private void LoadAllRolesAccessPermitions(string reportAllRoles)
        {
            try
            {
                if (Convert.ToBoolean(reportAllRoles))
                {
                    _allRolesAccess = true;
                }              
            }
            catch (InvalidCastException e)
            {
                _allRolesAccess = false;
                Log.Error("Error AppPermitions (AllRolesAccessConfigurations)!", e);
            }
            catch (Exception e)
            {
                _allRolesAccess = false;
                Log.Error("Error AppPermitions (AllRolesAccessConfigurations)!", e);
            }
        }

    }
}
