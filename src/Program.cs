namespace stenciL
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (stenciL game = new stenciL())
            {
                game.Run();
            }
        }
    }
#endif
}
