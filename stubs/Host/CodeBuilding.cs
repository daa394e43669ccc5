// Stand-in for the host IDE: code building. The language model builder and its helper make a tree of
// expressions and statements; each node's ToString() writes the IEC 61131-3 text of its subtree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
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

    public enum ExpressionKind
    {
        Variable, Literal, Operator, CompoAccess, Index, Deref, Parenthesis,
        Assignment, StructureInitialisation, ArrayInitialisation, Pragma, AssignmentStatement
    }

    /// <summary>
    /// One node of the tree: its kind, its own text (a name, a literal token, an operator, a pragma's
    /// content) and its children. ToString() writes the node from its children, so the text is always
    /// that of the tree as built.
    /// </summary>
    [Serializable]
    public class IecExpression : IAssignmentExpression, IStructureInitialization, ILiteralExpression, IVariableExpression, ICompoAccessExpression, IStatement
    {
        public IecExpression(ExpressionKind kind, string text, params IExpression[] children)
        {
            Kind = kind;
            Text = text;
            Children = children ?? new IExpression[0];
        }

        public ExpressionKind Kind { get; }
        public string Text { get; }
        public IExpression[] Children { get; }

        // A copy of the whole subtree (nodes of other builders are taken over as they are).
        public IecExpression Copy() => new IecExpression(Kind, Text, Children.Select(c => c is IecExpression x ? x.Copy() : c).ToArray());

        string Child(int i) => Children[i].ToString();
        string Join(int from) => string.Join(", ", Children.Skip(from).Select(c => c.ToString()));

        public override string ToString()
        {
            switch (Kind)
            {
                case ExpressionKind.Operator: return Text + "(" + Join(0) + ")";
                case ExpressionKind.CompoAccess: return Child(0) + "." + Child(1);
                case ExpressionKind.Index: return Child(0) + "[" + Join(1) + "]";
                case ExpressionKind.Deref: return Child(0) + "^";
                case ExpressionKind.Parenthesis: return "(" + Child(0) + ")";
                case ExpressionKind.Assignment: return Child(0) + " " + (Text ?? ":=") + " " + Child(1);
                case ExpressionKind.StructureInitialisation: return "(" + Join(0) + ")";
                case ExpressionKind.ArrayInitialisation: return "[" + Join(0) + "]";
                case ExpressionKind.Pragma: return "{" + Text + "}";
                case ExpressionKind.AssignmentStatement: return Child(0) + " := " + Child(1) + ";";
                default: return Text;
            }
        }
    }

    public class LanguageModelBuilder : ILanguageModelBuilder6
    {
        internal static IecExpression Node(ExpressionKind kind, string text, params IExpression[] children) => new IecExpression(kind, text, children);

        static IExpression Checked(IExpression e, string name) => e ?? throw new ArgumentNullException(name);

        // An IEC string literal: quote doubled as $' or $", and $$, $N, $R, $T, $L, $P, other control characters as $hh.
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
                    case '\f': sb.Append("$P"); break;
                    default:
                        if (c == quote) sb.Append('$').Append(c);
                        else if (c < ' ') sb.Append('$').Append(((int)c).ToString("X2"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append(quote).ToString();
        }

        public IStructureInitialization CreateStructureInitialisationEx(ISourcePosition pos, IEnumerable<IAssignmentExpression> assignments)
            => Node(ExpressionKind.StructureInitialisation, null, (assignments ?? Enumerable.Empty<IAssignmentExpression>()).Select(a => Checked(a, "assignments")).ToArray());

        public IStructureInitialization CreateStructureInitialisation(ISourcePosition pos, List<IAssignmentExpression> assignments) => CreateStructureInitialisationEx(pos, assignments);

        public IExpression CreateArrayInitialisation(ISourcePosition pos, List<IExpression> elements)
            => Node(ExpressionKind.ArrayInitialisation, null, (elements ?? new List<IExpression>()).Select(e => Checked(e, "elements")).ToArray());

        public IStatement CreatePragmaStatement2(ISourcePosition pos, string pragma) => Node(ExpressionKind.Pragma, pragma ?? string.Empty);

        public IAssignmentExpression CreateAssignmentExpression(ISourcePosition pos, IExpression lvalue, IExpression rvalue)
            => Node(ExpressionKind.Assignment, ":=", Checked(lvalue, "lvalue"), Checked(rvalue, "rvalue"));

        public IStatement CreateAssignmentStatement(ISourcePosition pos, IExpression lvalue, IExpression rvalue)
            => Node(ExpressionKind.AssignmentStatement, null, Checked(lvalue, "lvalue"), Checked(rvalue, "rvalue"));

        public IVariableExpression CreateVariableExpression(ISourcePosition pos, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("A variable needs a name", "name");
            return Node(ExpressionKind.Variable, name);
        }

        // The operators an expression can apply (the others, like GlobalVariableList or Task, are kinds of POUs).
        public IExpression CreateOperatorExpression(ISourcePosition pos, Operator op, IExpression operand)
        {
            if (op != Operator.Adr)
                throw new NotSupportedException("No expression operator: " + op);
            return Node(ExpressionKind.Operator, "ADR", Checked(operand, "operand"));
        }

        // The plug-in parses variable access paths only, which are never assignments.
        public IExpression ParseExpression(string expression, bool bAllowAssignment) => new AccessPathParser(expression).Parse();

        public ICompoAccessExpression CreateCompoAccessExpression(ISourcePosition pos, IVariableExpression compo, IVariableExpression component)
            => Node(ExpressionKind.CompoAccess, null, Checked(compo, "compo"), Checked(component, "component"));

        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, long value) => Node(ExpressionKind.Literal, value.ToString(CultureInfo.InvariantCulture));
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, bool value) => Node(ExpressionKind.Literal, value ? "TRUE" : "FALSE");
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, string value) => CreateLiteralExpression(pos, value, TypeClass.STRING);

        // The plug-in gives STRING and WSTRING values only: quoted, a WSTRING in double quotes.
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, string value, TypeClass typeClass)
            => Node(ExpressionKind.Literal, Quote(value, typeClass == TypeClass.WSTRING ? '"' : '\''));
    }

    /// <summary>
    /// Parses a variable access path into the builder's tree: names joined by '.', each one may be
    /// indexed by integers or names ([2], [i, -1]) or dereferenced (^). Anything else is a FormatException.
    /// </summary>
    class AccessPathParser
    {
        readonly string _text;
        readonly string[] _tokens;
        int _pos;

        public AccessPathParser(string text)
        {
            _text = text ?? string.Empty;
            _tokens = Regex.Matches(_text, @"[\p{L}_][\p{L}\p{Nd}_]*|-?\d+|\S").Cast<Match>().Select(m => m.Value).ToArray();
        }

        public IExpression Parse()
        {
            IExpression e = Name();
            while (_pos < _tokens.Length)
            {
                if (Accept("."))
                    e = LanguageModelBuilder.Node(ExpressionKind.CompoAccess, null, e, Name());
                else if (Accept("^"))
                    e = LanguageModelBuilder.Node(ExpressionKind.Deref, null, e);
                else if (Accept("["))
                {
                    var items = new List<IExpression> { e };
                    do
                        items.Add(Accept(IsNumber) is string number ? LanguageModelBuilder.Node(ExpressionKind.Literal, number) : Name());
                    while (Accept(","));
                    if (!Accept("]"))
                        throw Error("']' expected");
                    e = LanguageModelBuilder.Node(ExpressionKind.Index, null, items.ToArray());
                }
                else
                    throw Error("'" + _tokens[_pos] + "' in the path");
            }
            return e;
        }

        FormatException Error(string what) => new FormatException("Not a variable access path: \"" + _text + "\" (" + what + ")");

        string Accept(Func<string, bool> kind) => _pos < _tokens.Length && kind(_tokens[_pos]) ? _tokens[_pos++] : null;

        bool Accept(string token) => Accept(t => t == token) != null;

        IExpression Name() => LanguageModelBuilder.Node(ExpressionKind.Variable, Accept(IsName) ?? throw Error("a name expected"));

        static bool IsName(string t) => char.IsLetter(t[0]) || t[0] == '_';

        static bool IsNumber(string t) => char.IsDigit(t[t.Length - 1]) && !IsName(t);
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

    // Builds through the builder it is initialized with (the object it is given doesn't change what is built).
    public class LanguageModelBuilderHelper : ILanguageModelBuilderHelper
    {
        ILanguageModelBuilder6 _builder;

        public void Initialize(ILanguageModelBuilder6 lmb, int projectHandle, Guid objectGuid) => _builder = lmb ?? throw new ArgumentNullException("lmb");

        ILanguageModelBuilder6 B => _builder ?? throw new InvalidOperationException("The builder helper is not initialized");
        IVariableExpression V(string name) => B.CreateVariableExpression(null, name);

        public IExpression Var(string name) => V(name);
        public IExpression Adr(IExpression expression) => B.CreateOperatorExpression(null, Operator.Adr, expression);
        public IExpression Compo(string compo, string component) => B.CreateCompoAccessExpression(null, V(compo), V(component));

        // Any expression can be the left side of a component access; the stand-in's nodes are all IVariableExpressions.
        public IExpression Compo(IExpression compo, string component)
        {
            if (compo == null)
                throw new ArgumentNullException("compo");
            return B.CreateCompoAccessExpression(null, compo as IVariableExpression ?? new IecExpression(ExpressionKind.Parenthesis, null, compo), V(component));
        }

        public IExpression Dup(IExpression expression) => expression is IecExpression x ? x.Copy() : expression;
    }
}
