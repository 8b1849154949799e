/*
 * Turns a syntax tree of nested dictionaries into executable operation objects and defines the
 * simplest of them. FromAST dispatches on the "type" entry and recurses into child nodes, so the
 * whole tree is converted before any evaluation starts; Execute then walks it with a Context that
 * resolves names.
 */
namespace Belrabex.Utilities.LISPASTInterpreter
{
    using System.Collections.Generic;
    using System.Linq;

    
    public abstract class Op
    {
        public abstract object Execute(Context context);

        public static Op FromAST(Dictionary<string, object> ast)
        {
            // A node without a "type" entry throws KeyNotFoundException; any value not matched
            // below ends in the unrecognized-type exception.
            object type = ast["type"];
            if (type.Equals("nop"))
            {
                return new OpNop();
            }

            if (type.Equals("look"))
            {
                return new LookOp(ast["name"] as string);
            }

            if (type.Equals("call"))
            {
                var fn = FromAST(ast["callable"] as Dictionary<string, object>);
                Op[] operands;
                // JavaScriptSerializer yields ArrayList for JSON arrays, while a hand-built tree
                // may use object[]; each element must be a node dictionary, or Cast throws
                // InvalidCastException.
                if (ast["operands"] is System.Collections.ArrayList)
                {
                    operands = (ast["operands"] as System.Collections.ArrayList).Cast<Dictionary<string, object>>().Select(FromAST).ToArray();
                }
                else
                {
                    operands = (ast["operands"] as object[]).Cast<Dictionary<string, object>>().Select(FromAST).ToArray();
                }

                return new CallOp(fn, operands);
            }
            
            if (type.Equals("lambda"))
            {
                string[] paramNames;
                if (ast["parameterNames"] is System.Collections.ArrayList)
                {
                    paramNames = (ast["parameterNames"] as System.Collections.ArrayList).Cast<string>().ToArray();
                }
                else
                {
                    paramNames = (ast["parameterNames"] as object[]).Cast<string>().ToArray();
                }

                var body = FromAST(ast["body"] as Dictionary<string, object>);
                return new LambdaOp(paramNames, body);
            }
            
            if (type.Equals("const"))
            {
                return new OpConst(ast["value"]);
            }

            throw new System.Exception("unrecognized type: " + type);
        }
    }

    class OpNop : Op
    {
        public override object Execute(Context context)
        {
            return null;
        }
    }

    class OpConst : Op
    {
        object value;

        public OpConst(object value)
        {
            this.value = value;
        }

        public override object Execute(Context context)
        {
            return value;
        }
    }

    class LookOp : Op
    {
        string name;

        public LookOp(string name)
        {
            this.name = name;
        }

        public override object Execute(Context context)
        {
            // The name is resolved when this node runs, not when the tree is built, so an unknown
            // name fails only at execution.
            return context.Get(name);
        }
    }
}
