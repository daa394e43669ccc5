// Stand-in for the host IDE: code building (language model builder, IEC expressions and statements, builder helper).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Compiler;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Compiler
{
    public interface ISourcePosition { }
}

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExpression { }
    public interface IAssignmentExpression : IExpression { }
    public interface IStructureInitialization : IExpression { }
    public interface ILiteralExpression : IExpression { }
    public interface IVariableExpression : IExpression { }
    public interface ICompoAccessExpression : IExpression { }
    public interface IStatement { }
    public interface ILanguageModel { }

    public interface ILanguageModelBuilder6
    {
        IStructureInitialization CreateStructureInitialisationEx(ISourcePosition pos, IEnumerable<IAssignmentExpression> assignments);
        IStatement CreatePragmaStatement2(ISourcePosition pos, string pragma);
        IAssignmentExpression CreateAssignmentExpression(ISourcePosition pos, IExpression lvalue, IExpression rvalue);
        IVariableExpression CreateVariableExpression(ISourcePosition pos, string name);
        IExpression CreateOperatorExpression(ISourcePosition pos, Operator op, IExpression operand);
        IExpression ParseExpression(string expression, bool bAllowAssignment);
        ILiteralExpression CreateLiteralExpression(ISourcePosition pos, long value);
        ILiteralExpression CreateLiteralExpression(ISourcePosition pos, bool value);
        ILiteralExpression CreateLiteralExpression(ISourcePosition pos, string value);
        ILiteralExpression CreateLiteralExpression(ISourcePosition pos, string value, TypeClass typeClass);
        IExpression CreateArrayInitialisation(ISourcePosition pos, List<IExpression> elements);
        IStructureInitialization CreateStructureInitialisation(ISourcePosition pos, List<IAssignmentExpression> assignments);
        ICompoAccessExpression CreateCompoAccessExpression(ISourcePosition pos, IVariableExpression compo, IVariableExpression component);
        IStatement CreateAssignmentStatement(ISourcePosition pos, IExpression lvalue, IExpression rvalue);
    }

    public enum ExpressionKind { Variable, Literal, Operator, CompoAccess, Assignment, StructureInitialisation, ArrayInitialisation, Parsed, Pragma, AssignmentStatement }

    // One node of the expression tree; ToString() gives its IEC 61131-3 text.
    [Serializable]
    public class IecExpression : IAssignmentExpression, IStructureInitialization, ILiteralExpression, IVariableExpression, ICompoAccessExpression, IStatement
    {
        readonly string _text;
        public IecExpression(ExpressionKind kind, string text, params IExpression[] children) { Kind = kind; _text = text; Children = children ?? new IExpression[0]; }
        public ExpressionKind Kind { get; }
        public IExpression[] Children { get; }
        public IecExpression Copy() => new IecExpression(Kind, _text, Children);
        public override string ToString() => _text;
    }

    public class LanguageModelBuilder : ILanguageModelBuilder6
    {
        static IecExpression X(ExpressionKind kind, string text, params IExpression[] children) => new IecExpression(kind, text, children);

        static string List(IEnumerable<IExpression> items) => string.Join(", ", (items ?? Enumerable.Empty<IExpression>()).Select(e => e.ToString()));

        public static string Quote(string value, char quote)
        {
            var sb = new StringBuilder().Append(quote);
            foreach (char c in value ?? string.Empty)
            {
                switch (c)
                {
                    case '$': sb.Append("$$"); break;
                    case '\n': sb.Append("$N"); break;
                    case '\r': sb.Append("$R"); break;
                    case '\t': sb.Append("$T"); break;
                    default: if (c == quote) sb.Append('$'); sb.Append(c); break;
                }
            }
            return sb.Append(quote).ToString();
        }

        public IStructureInitialization CreateStructureInitialisationEx(ISourcePosition pos, IEnumerable<IAssignmentExpression> assignments)
        {
            var items = (assignments ?? Enumerable.Empty<IAssignmentExpression>()).Cast<IExpression>().ToArray();
            return X(ExpressionKind.StructureInitialisation, "(" + List(items) + ")", items);
        }

        public IStructureInitialization CreateStructureInitialisation(ISourcePosition pos, List<IAssignmentExpression> assignments) => CreateStructureInitialisationEx(pos, assignments);

        public IExpression CreateArrayInitialisation(ISourcePosition pos, List<IExpression> elements)
        {
            var items = (elements ?? new List<IExpression>()).ToArray();
            return X(ExpressionKind.ArrayInitialisation, "[" + List(items) + "]", items);
        }

        public IStatement CreatePragmaStatement2(ISourcePosition pos, string pragma) => X(ExpressionKind.Pragma, "{" + pragma + "}");
        public IAssignmentExpression CreateAssignmentExpression(ISourcePosition pos, IExpression lvalue, IExpression rvalue) => X(ExpressionKind.Assignment, lvalue + " := " + rvalue, lvalue, rvalue);
        public IStatement CreateAssignmentStatement(ISourcePosition pos, IExpression lvalue, IExpression rvalue) => X(ExpressionKind.AssignmentStatement, lvalue + " := " + rvalue + ";", lvalue, rvalue);
        public IVariableExpression CreateVariableExpression(ISourcePosition pos, string name) => X(ExpressionKind.Variable, name);
        public IExpression CreateOperatorExpression(ISourcePosition pos, Operator op, IExpression operand) => X(ExpressionKind.Operator, op.ToString().ToUpperInvariant() + "(" + operand + ")", operand);
        public IExpression ParseExpression(string expression, bool bAllowAssignment) => X(ExpressionKind.Parsed, (expression ?? string.Empty).Trim());
        public ICompoAccessExpression CreateCompoAccessExpression(ISourcePosition pos, IVariableExpression compo, IVariableExpression component) => X(ExpressionKind.CompoAccess, compo + "." + component, compo, component);
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, long value) => X(ExpressionKind.Literal, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, bool value) => X(ExpressionKind.Literal, value ? "TRUE" : "FALSE");
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, string value) => CreateLiteralExpression(pos, value, TypeClass.T_STRING);
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, string value, TypeClass typeClass) => X(ExpressionKind.Literal, Quote(value, typeClass == TypeClass.T_WSTRING ? '"' : '\''));
    }
}

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    public interface ILanguageModelBuilderHelper
    {
        void Initialize(ILanguageModelBuilder6 lmb, int projectHandle, Guid objectGuid);
        IExpression Var(string name);
        IExpression Adr(IExpression expression);
        IExpression Compo(string compo, string component);
        IExpression Compo(IExpression compo, string component);
        IExpression Dup(IExpression expression);
    }

    public class LanguageModelBuilderHelper : ILanguageModelBuilderHelper
    {
        public ILanguageModelBuilder6 Builder { get; private set; } = new LanguageModelBuilder();
        public int ProjectHandle { get; private set; } = -1;
        public Guid ObjectGuid { get; private set; }

        public void Initialize(ILanguageModelBuilder6 lmb, int projectHandle, Guid objectGuid)
        {
            Builder = lmb ?? new LanguageModelBuilder();
            ProjectHandle = projectHandle;
            ObjectGuid = objectGuid;
        }

        IVariableExpression V(string name) => Builder.CreateVariableExpression(null, name);
        public IExpression Var(string name) => V(name);
        public IExpression Adr(IExpression expression) => Builder.CreateOperatorExpression(null, Operator.Adr, expression);
        public IExpression Compo(string compo, string component) => Builder.CreateCompoAccessExpression(null, V(compo), V(component));
        public IExpression Compo(IExpression compo, string component)
            => Builder.CreateCompoAccessExpression(null, compo as IVariableExpression ?? new IecExpression(ExpressionKind.Parsed, compo.ToString(), compo), V(component));
        public IExpression Dup(IExpression expression) => expression is IecExpression x ? x.Copy() : expression;
    }
}
