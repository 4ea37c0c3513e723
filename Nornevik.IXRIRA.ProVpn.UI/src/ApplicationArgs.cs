/*
 * Turns the process command-line arguments into flags that the rest of the program can read. The
 * only flag here is server-load visibility, which is set when any argument equals its switch.
 */
using QUALAREN;
using ELDERIA;


namespace Nornevik.IXRIRA.ProVpn.UI
{
    class ApplicationArgs : IApplicationArgs
    {
        #region -- Consts declaration -------------------------------

        /// <summary>
        /// The match is exact and case-sensitive, so "-ServerLoadShow" or "-serverloadshow=1"
        /// leaves the flag false.
        /// </summary>
        private const string IsServerLoadVisibleArgument = "-serverloadshow";

        #endregion

        #region -- Fields declaration -------------------------------

        private readonly bool _isServerLoadVisible;

        #endregion

        #region -- Life cycle interface -----------------------------

        public ApplicationArgs(string[] args)
        {
            if (!args.IsNullOrEmpty())
            {
                // Repeating the switch changes nothing, because the flag can only go from false to
                // true.
                foreach (var arg in args)
                {
                    if (arg == IsServerLoadVisibleArgument)
                        _isServerLoadVisible = true;
                }
            }
        }

        #endregion

        #region -- Interface IApplicationArguments ------------------

        public bool IsServerLoadVisible { get { return _isServerLoadVisible; } }

        #endregion
    }
}
