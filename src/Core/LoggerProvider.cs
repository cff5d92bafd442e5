/*
 * Holds the single logger used by the whole program. It must be set exactly once through
 * Initialize before anything reads Logger.
 */
using System;

namespace winBundle.Core
{
    internal static class LoggerProvider
    {
        private static ILogger? _logger;
        private static bool _isInitialized = false;

        public static void Initialize(ILogger logger)
        {
            if (_isInitialized)
            {
                // A second call is rejected, so the logger cannot be swapped once set.
                throw new InvalidOperationException("Logger has already been initialized.");
            }

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The logger's Init runs before the flag is set; FileLogger uses it to create its
            // folder before the first write.
            _logger.Init();
            _isInitialized = true;
        }

        public static ILogger Logger
        {
            get
            {
                // Reading the logger before Initialize throws instead of returning null.
                return _logger ?? throw new InvalidOperationException("Logger is not initialized.");
            }
        }
    }
}
