namespace Jigsaw
{
#if WINDOWS || XBOX
    static class Program
    {
        static void Main(string[] args)
        {
            using (Jigsaw game = new Jigsaw())
            {
                game.Run();
            }
        }
    }
#endif
}
