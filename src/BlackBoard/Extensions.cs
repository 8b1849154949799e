/*
 * Fluent helpers that build FeatureKey and PolicyKey values from their parts and wrap a key in a
 * BBKeyCondition. The two flags passed are false, false for AsCondition, true, false for Not and
 * false, true for Explicit; Explicit on an existing condition sets ExplicitlyDefined and returns
 * it so calls can be chained.
 */
using static Belrabex.Utilities.CommonHeimdalData;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.Licensing;
using Belrabex.Utilities.State;

namespace Belrabex.Utilities.BlackBoard
{
    public static class Extensions
    {
        public static FeatureKey Aspect(this Features f, FeatureAspect fa)
        {
            return new FeatureKey(f, fa);
        }

        public static PolicyKey PolicyAspect(this StringKey k, PolicyAspect policy)
        {
            return new PolicyKey(k, policy);
        }

        public static BBKeyCondition AsCondition(this BBKey key)
        {
            return new BBKeyCondition(key, false, false);
        }

        public static BBKeyCondition Not(this BBKey key)
        {
            return new BBKeyCondition(key, true, false);
        }

        public static BBKeyCondition Explicit(this BBKey key)
        {
            // Sets only the explicit flag, as Explicit on a condition does.
            return new BBKeyCondition(key, false, true);
        }

        public static BBKeyCondition Explicit(this BBKeyCondition cond)
        {
            cond.ExplicitlyDefined = true;
            return cond;
        }
    }
}
