/*
 * An empty token whose reference identity alone marks one blackboard subscription.
 */
namespace Belrabex.Utilities.BlackBoard
{
    public class UnsubscribeKey
    {
    }
}
