namespace QUALAREN
{
    /// <summary>
    /// Tells whether a form is being closed by the engine or by the user.
    /// </summary>
    public enum FormClosingReason
    {
        Engine,
        User
    }
}
