namespace time.track.logic
{
    /// <summary>
    /// The core rules of the application, reached through the Logic that builds them.
    /// </summary>
    public class Core
    {
        #region Class variables

        private Logic _logic;

        #endregion

        public Core(Logic logic)
        {
            _logic = logic;
        }
    }
}
