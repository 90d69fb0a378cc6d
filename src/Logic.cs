/*
 * Wires the data layer to the rest of the logic. The constructor first builds DataLayer from the
 * connection settings and, when a connection string is present, checks the database version. Only
 * after that does it create Parameters and Core, handing each this instance, so both can reach an
 * initialized DbMethods.
 */
using time.track.utils.Shared;

namespace time.track.logic
{
    /// <summary>
    ///  Serve como ponte de ligação entre o BdMethods e a base de dados
    /// </summary>
    public class Logic
    {
        #region Class variables

        DataLayer.DataLayer dbMethods;
        
        Parameters parameters;

		Core core;

        #endregion

        #region Class Properties

        public DataLayer.DataLayer DbMethods
        {
            get { return dbMethods; }
        }

        public Parameters Parameters
        {
            get { return parameters; }
        }

		public Core Core
		{
			get { return core; }
		}

		#endregion

        public Logic(
            string SecurityToken, 
            string clientID, 
            string picturesLocattion, 
            bool useSqlite, 
            string sqlConnectionString,
            bool useCloud,
            string path,
            string language,
            string appVersion)
        {

            dbMethods = new DataLayer.DataLayer(SecurityToken, clientID, picturesLocattion, useSqlite, sqlConnectionString, useCloud);

            if (dbMethods.ConnectionString != "")
            {
                // This reduces to: always check in local mode, but in cloud mode only when a
                // client id is given.
                if (!useCloud || (useCloud && clientID != ""))
                    dbMethods.CheckDatabaseVersion(path, language, appVersion);
            }

            // Order matters: Parameters and Core receive this Logic, whose dbMethods is already
            // set at this point.
            parameters = new Parameters(this);

            core = new Core(this);
        }
    }
}
