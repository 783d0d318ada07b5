namespace D
{
    /// <summary>
    /// The result of the database check the diagnostic report is built from.
    /// </summary>
    public class DiagnosticInfo
    {
        private readonly bool hasProblems;

        public DiagnosticInfo(bool hasProblems)
        {
            this.hasProblems = hasProblems;
        }

        /// <summary>Whether the check found problems.</summary>
        public bool A() => hasProblems;
    }
}
