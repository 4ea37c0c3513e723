using GARVELIN;

namespace GARVELIN
{
    /// <summary>
    /// This class contains information about how message box used to close.
    /// </summary>
    public class MessageBoxExResult
    {
        /// <summary>
        /// Construct the instance of the result object by dialog
        /// result and information about underling the mechanism of
        /// results obtaining.
        /// </summary>
        /// <param name="dialogResult">Value of the DialogResult object.</param>
        /// <param name="closedByUser">Flag that determines how exactly results were obtained.
        /// If false then results were not obtained direct by user interaction.
        /// </param>
        public MessageBoxExResult(DialogResult dialogResult, bool closedByUser)
        {
            // ClosedByUser is false when the box closed without user input, such as by timeout.
            DialogResult = dialogResult;
            ClosedByUser = closedByUser;
        }

        /// <summary>
        /// Get the dialog result.
        /// </summary>
        public DialogResult DialogResult { get; private set; }

        /// <summary>
        /// Get the flag that determines how dialog result was obtained.
        /// If was false than result was not obtained by user interaction.
        /// </summary>
        public bool ClosedByUser { get; private set; }
    }
}
