/*
 * Entry point that runs one Updater.Start pass and then exits.
 */
namespace VitalZenUpdater
{
    static class Program
    {
        static void Main()
        {
            new Updater().Start();
        }
    }
}
