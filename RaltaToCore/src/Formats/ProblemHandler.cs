using System.Collections;
using System.Collections.Generic;

namespace RaltaTo.Core.Formats
{
    /// <summary>
    /// Collects problems that do not stop a load or save, such as a missing plugin, so they can be
    /// shown together afterwards.
    /// </summary>
    public class ProblemHandler : IEnumerable<string>
    {
        RaltaToContext mContext;
        List<string> mProblems = new List<string>();

        public ProblemHandler(RaltaToContext context)
        {
            mContext = context;
        }

        public bool HasProblems
        {
            get { return mProblems.Count > 0; }
        }

        public void AddProblem(string problem)
        {
            mProblems.Add(problem);
        }

        public void AddProblemRange(IEnumerable<string> problems)
        {
            mProblems.AddRange(problems);
        }

        public void ClearProblems()
        {
            mProblems.Clear();
        }

        /// <summary>
        /// Hands all problems, one a line, to the context's ReportProblem and clears them.
        /// </summary>
        internal void Report()
        {
            if (HasProblems)
            {
                mContext.ReportProblem(string.Join("\n", mProblems));
                ClearProblems();
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            return mProblems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
