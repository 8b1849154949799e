/*
 * Holds one level of name-to-value bindings, built either from a dictionary or from parallel name
 * and value arrays.
 */
namespace Belrabex.Utilities.LISPASTInterpreter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    public class Scope
    {
        private Dictionary<string, object> scope;

        public Scope(Dictionary<string, object> dct)
        {
            // Copies the entries, so the caller's dictionary is not referenced afterwards.
            this.scope = dct.Keys.ToDictionary(a => a, k => dct[k]);
        }

        public Scope(string[] names, object[] values)
        {
            // Binds names[i] to values[i]; a repeated name throws ArgumentException.
            this.scope = Enumerable.Range(0, names.Length).ToDictionary(i => names[i], i => values[i]);
        }

        public object Get(string key)
        {
            return this.scope[key];
        }

        public bool Contains(string key)
        {
            return this.scope.ContainsKey(key);
        }
    }
}
