// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Base of InstantiateAsync's operation; holds the global integration time budget.</summary>
    public class AsyncInstantiateOperation : AsyncOperation
    {
        internal static float s_IntegrationTimeMS = 2f;

        internal AsyncInstantiateOperation()
        {
        }

        public static void SetIntegrationTimeMS(float integrationTimeMS)
        {
            s_IntegrationTimeMS = integrationTimeMS;
        }
    }
}
