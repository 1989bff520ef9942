using System;
using DormeTix.Unity.Engine.IO;
using Example;
using StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts and ends with an empty scene and no USB ports.</summary>
    public abstract class SceneTest : IDisposable
    {
        protected SceneTest()
        {
            Player.Reset();
        }

        public void Dispose()
        {
            // A scan left running would outlive the scene in UsbSerial's static state.
            UsbSerial.StopScan();
            Player.Reset();
            ToolScene.Unplug();
        }
    }
}
