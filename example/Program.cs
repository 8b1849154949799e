using System;
using System.IO;
using System.Linq;
using Belrabex.Utilities.Policy;
using static Belrabex.Utilities.CommonHeimdalData.BlackBoard;

namespace PolicyExample
{
    /// <summary>
    /// Applies a policy document to a new blackboard for the member groups given, and prints the
    /// policy that applied and every setting with its value.
    /// Usage: PolicyExample.exe POLICY-FILE [GROUP...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PolicyExample.exe POLICY-FILE [GROUP...]");
                return 2;
            }

            Policy policy;
            try
            {
                policy = Policy.FromString(File.ReadAllText(args[0]));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error: {0}: {1}", args[0], ex.Message.Replace(Environment.NewLine, " "));
                return 1;
            }

            var board = new Belrabex.Utilities.BlackBoard.BlackBoard();
            var applied = policy.Apply(board, args.Skip(1).ToList());
            Console.WriteLine("policy: {0}", applied.Name);

            // PolicyWrapper hands out these settings one by one as IPolicySetting<T>.
            var wrapper = new PolicyWrapper(board);
            Console.WriteLine("language (through PolicyWrapper): {0}", wrapper.Get<string>(PolicyKeys.Language).GetValue());
            foreach (var setting in PolicyKeys.GetSettings(board).OrderBy(s => s.Key))
            {
                Console.WriteLine("{0} = {1}{2}", setting.Key, ((dynamic)setting.Value).GetValue(), setting.Value.Writable ? " (writable)" : "");
            }

            return 0;
        }
    }
}
