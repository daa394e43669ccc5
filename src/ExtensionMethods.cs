/*
 * Collects the variables of a signature together with those it inherits through its chain of base
 * signatures, looking up each base by id in the given scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    public static class ExtensionMethods
    {
        public static IEnumerable<IVariable> AllVarsInclBase(this ISignature sign, IScope scope)
        {
            List<IVariable> retVal = new List<IVariable>();
            HashSet<ISignature> alreadyVisited = new HashSet<ISignature>();
            GetAllVariables(sign, scope, retVal, alreadyVisited);
            return retVal;
        }

        /// <summary>
        /// Recurses into the base before adding the signature's own variables, so base members come
        /// first: for C based on B based on A, the result is A's, then B's, then C's. The visited
        /// set stops a cyclic chain. An id of -1 means no base, and an id the scope cannot resolve
        /// ends the chain there.
        /// </summary>
        private static void GetAllVariables(ISignature sign, IScope scope, List<IVariable> vars, HashSet<ISignature> alreadyVisited)
        {
            if (alreadyVisited.Contains(sign))
            {
                return;
            }
            alreadyVisited.Add(sign);
            if (sign.BaseSignatureId != -1)
            {
                ISignature baseSign = scope[sign.BaseSignatureId];
                if (baseSign != null)
                {
                    GetAllVariables(baseSign, scope, vars, alreadyVisited);
                }
            }

            vars.AddRange(sign.All);
        }
    }
}
