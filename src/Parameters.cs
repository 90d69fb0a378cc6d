namespace time.track.logic
{
    /// <summary>
    /// The application's parameters, reached through the Logic that builds them.
    /// </summary>
    public class Parameters
    {
        #region Class variables

        private Logic _logic;

        #endregion

        public Parameters(Logic logic)
        {
            _logic = logic;
        }
    }
}
