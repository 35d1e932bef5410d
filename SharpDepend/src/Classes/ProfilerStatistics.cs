/*
 * Keeps a static registry of every ProfilerStatistics created, held through weak references, and
 * reports a label and the current element count of each collection still alive. GetListsInfo walks
 * the registry and drops entries whose instance has been collected; GetListsInfoAsText formats
 * that result one entry per line. Both reuse static buffers, so each call overwrites what the
 * previous call returned.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SharpDepend.Classes
{
    public struct ProfilerInstance
    {
        public string TypeName { get; set; }
        public string Info { get; set; }

        public override string ToString()
        {
            return TypeName +": "+ Info;
        }
    }

    public class ProfilerStatistics
    {
        private static List<WeakReference> mReferences = new List<WeakReference>();
        private string DEBUGNAME;
        private System.Collections.ICollection pList;

        public ProfilerStatistics(string DEBUGNAME, System.Collections.ICollection pList)
        {
            this.DEBUGNAME = DEBUGNAME;
            this.pList = pList;

            mReferences.Add(new WeakReference(this));
        }

        private static List<ProfilerInstance> output = new List<ProfilerInstance>();

        public static List<ProfilerInstance> GetListsInfo()
        {
            output.Clear();

            // Walks backwards so that RemoveAt on a dead entry does not shift entries still to be
            // visited.
            for (int i = mReferences.Count - 1; i >= 0; i--)
            {
                WeakReference mRef = mReferences[i];
                if (mRef.IsAlive)
                {
                    ProfilerStatistics pStat = (ProfilerStatistics)mRef.Target;

                    output.Add(new ProfilerInstance()
                    {
                        TypeName = pStat.DEBUGNAME,
                        Info = "Count: " + pStat.pList.Count
                    });
                }
                else
                {
                    mReferences.RemoveAt(i);
                }
            }

            return output;
        }

        private static StringBuilder mSB = new StringBuilder();

        public static string GetListsInfoAsText()
        {
            var list = GetListsInfo();

            mSB.Clear();
            foreach (var v in list)
            {
                mSB.AppendLine(v.ToString());
            }

            return mSB.ToString();
        }
    }
}
