using System;
using RDotNet;

namespace Data_Viewer.IO
{
    /// <summary>
    /// The process's R engine. R starts once per process, on the first call.
    /// </summary>
    public static class REngineClass
    {
        private static REngine engine;

        /// <summary>
        /// The R engine, or null when R cannot be started.
        /// </summary>
        public static REngine GetInitializedREngine()
        {
            if (engine == null)
            {
                try
                {
                    engine = REngine.GetInstance();
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return engine;
        }
    }
}
