/*
 * Runs a program given as a JSON syntax tree: the text is parsed into nested dictionaries,
 * converted to operation objects, then executed against the built-ins plus the caller's names.
 */
namespace Belrabex.Utilities.LISPASTInterpreter
{
    using System.Collections.Generic;
    using System.Web.Script.Serialization;


    public class Lisp
    {
        public static object Execute(string json, Dictionary<string, object> environment)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            var  ast = js.Deserialize<Dictionary<string,object>>(json);
            var code = Op.FromAST(ast);
            return ExecuteAST(code, environment);
        }

        public static object ExecuteAST(Op code, Dictionary<string, object> environment)
        {
            Context context = new Context();
            context.PushScope(new GlobalScope());
            // Pushed after the global scope so caller names shadow built-ins such as sum; the
            // dictionary is copied, so later changes to it go unseen.
            context.PushScope(new Scope(environment));
            return code.Execute(context);
        }
    }
}
