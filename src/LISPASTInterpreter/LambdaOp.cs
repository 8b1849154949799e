/*
 * AST node for a lambda: executing it yields a Callable bound to Call, which checks the argument
 * count, pushes a scope binding parameter names to arguments, runs the body and pops the scope in
 * finally, even when the body throws.
 */
using System;

namespace Belrabex.Utilities.LISPASTInterpreter
{
    internal class LambdaOp : Op
    {
        private readonly string[] _parameterNames;
        private readonly Op _body;

        public LambdaOp(string[] args, Op body)
        {
            _parameterNames = args;
            _body = body;
        }

        public override object Execute(Context context)
        {
            // The context at definition is not captured; the body runs against whatever context is
            // passed to Call, so free names resolve in the caller's scopes.
            return new Callable(Call);
        }

        public object Call(Context context, object[] args)
        {
            if (args.Length != _parameterNames.Length)
            {
                throw new Exception("Arguments to lamdba count doesn't work!");
            }
            context.PushScope(new Scope(_parameterNames, args));
            try
            {
                return _body.Execute(context);
            }
            finally
            {
                context.PopScope();
            }
        }
    }
}
