using System;

namespace QUALAREN.Plugins
{
    /// <summary>
    /// Raised by a plugin data loader; PluginBehavior then repeats the call on the default loader.
    /// </summary>
    [Serializable]
    public class PluginException : Exception
    {
    }
}
