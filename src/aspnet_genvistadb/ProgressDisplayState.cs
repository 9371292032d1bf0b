using System;

namespace aspnet_genvistadb
{
    /// <summary>
    /// Whether a step row of the steps list has sub-steps, and if so whether they are shown.
    /// </summary>
    public enum ProgressDisplayState
    {
        None,
        Open,
        Closed
    }
}
