/*
 * Declares a contract of two parameterless methods, each returning a string.
 */
namespace BelviLix.Plugins.Statistics
{
    public interface IStatistics
    {
        string StatisticsProductClass();

        string StatisticsCustomClass();
    }
}
