/*
 * Logging contract made of an initialisation call and a single-message logging method.
 */
namespace winBundle.Core
{
    interface ILogger
    {
        void Init();
        void Log(string logMessage);
    }
}
