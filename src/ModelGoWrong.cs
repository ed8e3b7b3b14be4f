/*
 * Plain data for the mishap catalogue: each GoWrong holds a name and eligibility flags, and each
 * ToggledGoWrong pairs a name with an enabled flag.
 */
using Verse;

namespace SometimesRaidsGoWrong
{
    public class GoWrong
    {
        public string InternalName { get; set; }
        public bool PodsCanUse { get; set; }
        public bool WalkinCanUse { get; set; }
        public bool MechanoidsCanUse { get; set; }
        public bool SummonsMechanoids { get; set; }
    }

    public class ToggledGoWrong
    {
        public string InternalName { get; set; }
        public bool IsEnabled { get; set; }
    }
}
