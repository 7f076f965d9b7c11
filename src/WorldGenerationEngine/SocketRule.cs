namespace WorldGenerationEngine
{
    /// <summary>
    /// A rule over the socket grid: Init and PreProcess once, Pass once a pass, PostProcess at the end.
    /// </summary>
    public abstract class SocketRule
    {
        public abstract void Init();

        public abstract void PreProcess();

        public abstract void Pass();

        public abstract void PostProcess();
    }
}
