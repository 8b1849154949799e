/*
 * AST node for a call: it evaluates the callee to a Callable, evaluates the arguments in order in
 * the same context, then invokes the Callable with them. A callee that is not a Callable throws
 * InvalidCastException.
 */
using System.Linq;

namespace Belrabex.Utilities.LISPASTInterpreter
{
    internal class CallOp : Op
    {
        private readonly Op _callable;
        private readonly Op[] _parameterValues;

        public CallOp(Op cb, Op[] args)
        {
            _callable = cb;
            _parameterValues = args;
        }

        public override object Execute(Context context)
        {
            var callable = (Callable)_callable.Execute(context);
            var parameterValues = _parameterValues.Select(o => o.Execute(context)).ToArray();
            return callable(context, parameterValues);
        }
    }
}
