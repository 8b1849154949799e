/*
 * Supplies the built-in names every evaluation starts with: the booleans true and false and three
 * callables, any, eq? and sum. The table is built once in the static constructor and handed to
 * each new instance, which the Scope constructor copies into its own dictionary, so each instance
 * holds separate entries while the callable objects themselves are shared.
 */
namespace Belrabex.Utilities.LISPASTInterpreter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;


    public class GlobalScope : Scope
    {
        private static Dictionary<string, object> scope;

        static GlobalScope()
        {
            // For eq?, the reference test makes two nulls equal, and Equals catches equal boxed
            // values: two boxed 3s are different objects but compare equal. Sum casts every
            // argument to int, so a boxed long throws, no arguments give 0, and a total past the
            // int range throws OverflowException.
            scope = new Dictionary<string, object>
                {
                    {"true", true},
                    {"false", false},
                    {
                        "any", new Callable((context, parameters) =>
                                                    {
                                                        // The checks run in order, so the error reports the
                                                        // first problem found; any parameters past the
                                                        // second are ignored.
                                                        if (parameters == null)
                                                        {
                                                            throw new ArgumentNullException("parameters");
                                                        }

                                                        if (parameters.Length < 2)
                                                        {
                                                            throw new ArgumentException("Expected at least 2 arguments");
                                                        }

                                                        if (!(parameters[0] is Callable))
                                                        {
                                                            throw new ArgumentException("Expected a Callable as the first parameter");    
                                                        }

                                                        var p = parameters[0] as Callable;
                                                        if (p == null)
                                                        {
                                                            throw new ArgumentNullException("parameters[0]");
                                                        }

                                                        if (!(parameters[1] is IEnumerable<object>))
                                                        {
                                                            throw new ArgumentException("Expected an IEnumerable as the sencond parametr");    
                                                        }

                                                        var arr = parameters[1] as IEnumerable<object>;
                                                        if (arr == null)
                                                        {
                                                            throw new ArgumentNullException("parameters[1]");
                                                        }

                                                        // Each element is passed to the predicate as a
                                                        // one-element argument array and the result is cast
                                                        // to bool, so a predicate returning anything else
                                                        // throws InvalidCastException. Any stops at the
                                                        // first true, and an empty sequence gives false.
                                                        return arr.Any(o => (bool)p(context, new object[] { o }));
                                                    })
                    },
                    {
                        "eq?", new Callable((context, parameters) => parameters[0] == parameters[1] || 
                                                                        (parameters[0] != null && parameters[0].Equals(parameters[1])))
                    },
                    {
                        "sum", new Callable((context, parameters) => (parameters.Cast<int>()).Sum())
                    }
                };
        }

        public GlobalScope()
            : base(scope)
        {
        }
    }
}
