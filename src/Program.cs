namespace TentacleUprising
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            TentacleUprisingMain.Instance.Run();
        }
    }
#endif
}
