/*
 * Resolves names through a stack of scopes in which the most recently pushed scope is searched
 * first, so inner names shadow outer ones.
 */
namespace Belrabex.Utilities.LISPASTInterpreter
{
    using System;
    using System.Collections.Generic;


    public class Context
    {
        private List<Scope> scopes;

        public Context()
        {
            this.scopes = new List<Scope>();
        }

        public object Get(string name)
        {
            // Index 0 is the innermost scope and the first match wins; a name found in no scope
            // throws.
            foreach (Scope scope in this.scopes)
            {
                if (scope.Contains(name))
                {
                    return scope.Get(name);
                }
            }

            throw new Exception("unable to resolve name: " + name);
        }

        public void PushScope(Scope scope)
        {
            this.scopes.Insert(0, scope);
        }

        public void PopScope()
        {
            // Must be paired with PushScope, since RemoveAt on an empty stack throws.
            this.scopes.RemoveAt(0);
        }
    }
}
