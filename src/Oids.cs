namespace time.track.utils.Shared
{
    /// <summary>
    /// Fixed ids that the database and the code share.
    /// </summary>
    public static class Oids
    {
        public const string oidUsers = "6f1c2a4e-3b5d-4c7e-9a1f-2d8b0e6c4a10";
        public const string oidMovimentsTypeTaskStart = "b2e7d9c1-5a3f-4e8b-8c6d-1f0a9e7b3c21";
        public const string oidMovimentsTypeTaskExit = "c4a8f0e2-7d1b-4f6c-9e3a-5b2d8c0f1e32";
    }
}
