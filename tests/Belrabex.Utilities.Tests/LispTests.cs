/*
 * Builds JSON syntax trees with small string helpers and runs them through Lisp.Execute against a
 * dictionary environment. Nodes are look (a name lookup), const (a literal JSON value), call and
 * lambda. Built-in names such as any, eq?, sum and true resolve unless the environment defines the
 * same name.
 */
using System;
using System.Collections.Generic;
using Belrabex.Utilities.LISPASTInterpreter;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class LispTests
    {
        /// <summary>
        /// The helpers concatenate without escaping, so names must not contain quotes.
        /// </summary>
        private static string Look(string name) => "{\"type\":\"look\",\"name\":\"" + name + "\"}";

        private static string Const(string json) => "{\"type\":\"const\",\"value\":" + json + "}";

        private static string Call(string callable, params string[] operands) =>
            "{\"type\":\"call\",\"callable\":" + callable + ",\"operands\":[" + string.Join(",", operands) + "]}";

        /// <summary>
        /// With no names, string.Join gives "", so the array becomes [""]: one parameter with an
        /// empty name.
        /// </summary>
        private static string Lambda(string body, params string[] names) =>
            "{\"type\":\"lambda\",\"parameterNames\":[\"" + string.Join("\",\"", names) + "\"],\"body\":" + body + "}";

        private static object Run(string json, Dictionary<string, object> environment = null) =>
            Lisp.Execute(json, environment ?? new Dictionary<string, object>());

        private static Dictionary<string, object> Groups(params string[] groups) =>
            new Dictionary<string, object> { { "groups", new List<string>(groups) } };

        /// <summary>
        /// A one-parameter lambda that compares its argument g with "admins".
        /// </summary>
        private static readonly string IsAdmins = Lambda(Call(Look("eq?"), Look("g"), Const("\"admins\"")), "g");

        [Fact]
        public void FilterMatchesAnyGroupAndSums()
        {
            // any applies the lambda to each item of the groups list and is true when any call
            // returns true.
            var filter = Call(Look("any"), IsAdmins, Look("groups"));
            Assert.Equal(true, Run(filter, Groups("users", "admins")));
            Assert.Equal(false, Run(filter, Groups("users")));
            // sum adds its operands: 1 + 2 + 3 gives 6, boxed as an int. A nop node gives null.
            Assert.Equal(6, Run(Call(Look("sum"), Const("1"), Const("2"), Const("3"))));
            Assert.Null(Run("{\"type\":\"nop\"}"));
            Assert.Equal(true, Run(Look("true")));
        }

        [Fact]
        public void LambdaParametersShadowOuterNamesOnlyInsideTheBody()
        {
            // The environment defines g and also replaces the built-in true.
            var environment = new Dictionary<string, object> { { "g", "outer" }, { "true", "shadowed" } };
            // The call binds g to "inner" inside the lambda body only.
            var inner = Call(Lambda(Look("g"), "g"), Const("\"inner\""));
            Assert.Equal("inner", Run(inner, environment));
            // After the call the lambda's scope is popped and the environment's g is seen again.
            var both = Call(Lambda(Look("g"), "x"), inner);
            Assert.Equal("outer", Run(both, environment));
            Assert.Equal("shadowed", Run(Look("true"), environment));
            // An unknown name throws a plain Exception; Assert.Throws demands that exact type.
            Assert.Throws<Exception>(() => Run(Look("missing")));
        }

        [Fact]
        public void LambdaArityMustMatch()
        {
            // Two operands passed to a one-parameter lambda are refused, with a message that
            // mentions the count.
            var ex = Assert.Throws<Exception>(() => Run(Call(IsAdmins, Const("1"), Const("2"))));
            Assert.Contains("count", ex.Message);
        }

        [Fact]
        public void AnyRejectsMalformedArguments()
        {
            // any needs two operands, a callable first operand and a list second operand. If the
            // lambda returns a non-bool, the result fails its cast to bool.
            Assert.Throws<ArgumentException>(() => Run(Call(Look("any"), IsAdmins)));
            Assert.Throws<ArgumentException>(() => Run(Call(Look("any"), Const("1"), Look("groups")), Groups("admins")));
            Assert.Throws<ArgumentException>(() => Run(Call(Look("any"), IsAdmins, Const("1"))));
            Assert.Throws<InvalidCastException>(() => Run(Call(Look("any"), Lambda(Const("1"), "g"), Look("groups")), Groups("admins")));
            // An unknown node type throws a plain Exception.
            Assert.Throws<Exception>(() => Run("{\"type\":\"unknown\"}"));
        }
    }
}
