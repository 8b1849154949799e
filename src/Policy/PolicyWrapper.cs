/*
 * Looks up policy settings by their string key in the table that PolicyKeys builds for a
 * blackboard. When no blackboard is given, the shared instance is used.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static Belrabex.Utilities.CommonHeimdalData.BlackBoard;
using Belrabex.Utilities.BlackBoard;

namespace Belrabex.Utilities.Policy
{
    public class PolicyWrapper
    {
        private readonly IBlackBoard _blackBoard;
        private readonly Dictionary<string, IPolicy> _settings;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PolicyWrapper(IBlackBoard blackBoard = null)
        {
            _blackBoard = blackBoard ?? BlackBoard.BlackBoard.Instance;
            _settings = PolicyKeys.GetSettings(_blackBoard);
        }

       [MethodImpl(MethodImplOptions.NoInlining)]
        public IPolicySetting<T> Get<T>(StringKey k)
        {
            // An unknown key makes the indexer throw. A setting whose value type is not T comes
            // back as null through the as cast.
            return _settings[k.ToString()] as IPolicySetting<T>;
        }
    }
}
