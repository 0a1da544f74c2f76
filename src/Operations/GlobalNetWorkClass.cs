using System;

namespace SimServerApp.Operations
{
    /// <summary>
    /// Base of every message between this program and the server. A received message runs its
    /// Execute on a thread of its own.
    /// </summary>
    [Serializable]
    public abstract class GlobalNetWorkClass
    {
        public abstract void Execute();
    }
}
