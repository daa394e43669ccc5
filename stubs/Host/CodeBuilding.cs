// Stand-in for the host IDE: code building. The language model builder and its helper make a tree of
// expressions and statements; each node's ToString() writes the IEC 61131-3 text of its subtree.
using System;
using System.Collections.Generic;
using System.Globalization;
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

    public enum ExpressionKind
    {
        Variable, Literal, Operator, CompoAccess, Index, Call, Deref, Unary, Binary, Parenthesis,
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
                case ExpressionKind.Call: return Child(0) + "(" + Join(1) + ")";
                case ExpressionKind.Deref: return Child(0) + "^";
                case ExpressionKind.Unary: return Text == "NOT" ? "NOT " + Child(0) : Text + Child(0);
                case ExpressionKind.Binary: return Child(0) + " " + Text + " " + Child(1);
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

        public IExpression ParseExpression(string expression, bool bAllowAssignment) => new IecParser(expression).Parse(bAllowAssignment);

        public ICompoAccessExpression CreateCompoAccessExpression(ISourcePosition pos, IVariableExpression compo, IVariableExpression component)
            => Node(ExpressionKind.CompoAccess, null, Checked(compo, "compo"), Checked(component, "component"));

        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, long value) => Node(ExpressionKind.Literal, value.ToString(CultureInfo.InvariantCulture));
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, bool value) => Node(ExpressionKind.Literal, value ? "TRUE" : "FALSE");
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, string value) => CreateLiteralExpression(pos, value, TypeClass.STRING);

        // STRING and WSTRING values are quoted; the text of another type is written as a typed literal (INT#5).
        public ILiteralExpression CreateLiteralExpression(ISourcePosition pos, string value, TypeClass typeClass)
        {
            if (typeClass == TypeClass.STRING || typeClass == TypeClass.WSTRING)
                return Node(ExpressionKind.Literal, Quote(value, typeClass == TypeClass.WSTRING ? '"' : '\''));
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("A " + typeClass + " literal needs a value", "value");
            return Node(ExpressionKind.Literal, typeClass + "#" + value.Trim());
        }
    }

    /// <summary>
    /// Parses IEC 61131-3 expressions into the builder's tree: literals (numbers with base and type
    /// prefixes, TRUE/FALSE, strings, wide strings), variables with component access, indexes,
    /// dereference and calls (ADR(x) becomes an operator node), unary and binary operators by IEC
    /// precedence, parentheses, and with bAllowAssignment one assignment "a := b".
    /// </summary>
    class IecParser
    {
        static readonly string[][] s_levels =
        {
            new[] { "OR" }, new[] { "XOR" }, new[] { "AND", "&" }, new[] { "=", "<>" },
            new[] { "<", ">", "<=", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "MOD" },
        };

        readonly string _text;
        readonly List<string> _tokens = new List<string>();
        int _pos;

        public IecParser(string text)
        {
            _text = text ?? string.Empty;
            Tokenize();
        }

        public IExpression Parse(bool allowAssignment)
        {
            if (_tokens.Count == 0)
                throw Error("an empty expression");
            IExpression e = Expression(0);
            if (allowAssignment && Accept(":="))
                e = LanguageModelBuilder.Node(ExpressionKind.Assignment, ":=", e, Expression(0));
            if (_pos < _tokens.Count)
                throw Error("'" + _tokens[_pos] + "' after the expression");
            return e;
        }

        FormatException Error(string what) => new FormatException("Not an IEC expression: \"" + _text + "\" (" + what + ")");

        string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;

        bool Accept(string token)
        {
            if (Peek == null || !string.Equals(Peek, token, StringComparison.OrdinalIgnoreCase))
                return false;
            _pos++;
            return true;
        }

        void Expect(string token)
        {
            if (!Accept(token))
                throw Error("'" + token + "' expected" + (Peek == null ? " at the end" : " before '" + Peek + "'"));
        }

        IExpression Expression(int level)
        {
            if (level == s_levels.Length)
                return Unary();
            IExpression left = Expression(level + 1);
            for (string op; (op = s_levels[level].FirstOrDefault(Accept)) != null;)
                left = LanguageModelBuilder.Node(ExpressionKind.Binary, op, left, Expression(level + 1));
            return left;
        }

        IExpression Unary()
        {
            if (Accept("NOT"))
                return LanguageModelBuilder.Node(ExpressionKind.Unary, "NOT", Unary());
            if (Accept("-"))
                return LanguageModelBuilder.Node(ExpressionKind.Unary, "-", Unary());
            IExpression e = Postfix();
            while (Accept("**"))
                e = LanguageModelBuilder.Node(ExpressionKind.Binary, "**", e, Postfix());
            return e;
        }

        IExpression Postfix()
        {
            IExpression e = Primary();
            while (!(e is IecExpression literal && literal.Kind == ExpressionKind.Literal))
            {
                if (Accept("."))
                    e = LanguageModelBuilder.Node(ExpressionKind.CompoAccess, null, e, Identifier());
                else if (Accept("^"))
                    e = LanguageModelBuilder.Node(ExpressionKind.Deref, null, e);
                else if (Accept("["))
                    e = LanguageModelBuilder.Node(ExpressionKind.Index, null, new[] { e }.Concat(List("]", false)).ToArray());
                else if (Accept("("))
                {
                    IExpression[] args = List(")", true);
                    bool adr = e is IecExpression v && v.Kind == ExpressionKind.Variable && string.Equals(v.Text, "ADR", StringComparison.OrdinalIgnoreCase);
                    if (adr && args.Length != 1)
                        throw Error("ADR takes one operand");
                    e = adr ? LanguageModelBuilder.Node(ExpressionKind.Operator, "ADR", args)
                        : LanguageModelBuilder.Node(ExpressionKind.Call, null, new[] { e }.Concat(args).ToArray());
                }
                else
                    return e;
            }
            return e;
        }

        // Items up to the closing token; call arguments may be named (x := 1) or outputs (y => v).
        IExpression[] List(string close, bool named)
        {
            var items = new List<IExpression>();
            if (Accept(close))
                return items.ToArray();
            do
            {
                IExpression item = Expression(0);
                string op = named ? new[] { ":=", "=>" }.FirstOrDefault(Accept) : null;
                items.Add(op == null ? item : LanguageModelBuilder.Node(ExpressionKind.Assignment, op, item, Expression(0)));
            } while (Accept(","));
            Expect(close);
            return items.ToArray();
        }

        IExpression Identifier()
        {
            string t = Peek;
            if (t == null || !IsIdentifier(t))
                throw Error("a name expected" + (t == null ? " at the end" : " before '" + t + "'"));
            _pos++;
            return LanguageModelBuilder.Node(ExpressionKind.Variable, t);
        }

        IExpression Primary()
        {
            string t = Peek ?? throw Error("an operand expected at the end");
            if (Accept("("))
            {
                IExpression inner = Expression(0);
                Expect(")");
                return LanguageModelBuilder.Node(ExpressionKind.Parenthesis, null, inner);
            }
            bool boolean = string.Equals(t, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(t, "FALSE", StringComparison.OrdinalIgnoreCase);
            if (boolean || char.IsDigit(t[0]) || t[0] == '\'' || t[0] == '"' || t.Contains('#'))
            {
                _pos++;
                return LanguageModelBuilder.Node(ExpressionKind.Literal, boolean ? t.ToUpperInvariant() : t);
            }
            return Identifier();
        }

        static readonly HashSet<string> s_keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "AND", "OR", "XOR", "NOT", "MOD" };

        static bool IsIdentifier(string t) => (char.IsLetter(t[0]) || t[0] == '_') && !t.Contains('#') && !s_keywords.Contains(t);

        void Tokenize()
        {
            string s = _text;
            for (int i = 0; i < s.Length;)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'' || c == '"')
                {
                    for (i++; i < s.Length && s[i] != c; i++)
                        if (s[i] == '$') i++;
                    if (i >= s.Length)
                        throw Error("an unterminated string");
                    i++;
                }
                else if (char.IsLetterOrDigit(c) || c == '_')
                {
                    // Names, keywords and numbers; '#' joins base or type prefixes (16#FF, INT#5, T#1s),
                    // a '.' between digits makes a real, a sign after an exponent belongs to it.
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#'
                        || s[i] == '.' && char.IsDigit(c) && i + 1 < s.Length && char.IsDigit(s[i + 1])
                        || (s[i] == '+' || s[i] == '-') && char.IsDigit(c) && (s[i - 1] == 'e' || s[i - 1] == 'E') && !s.Substring(start, i - start).Contains('#')))
                        i++;
                    string word = s.Substring(start, i - start);
                    _tokens.Add(s_keywords.Contains(word) ? word.ToUpperInvariant() : word);
                    continue;
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    i += two == ":=" || two == "=>" || two == "<=" || two == ">=" || two == "<>" || two == "**" ? 2 : 1;
                    if (i - start == 1 && "+-*/=<>()[].,^&".IndexOf(c) < 0)
                        throw Error("the character '" + c + "'");
                }
                _tokens.Add(s.Substring(start, i - start));
            }
        }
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

    // Builds through the builder it is initialized with, for the object (project handle, guid) it was given.
    public class LanguageModelBuilderHelper : ILanguageModelBuilderHelper
    {
        public ILanguageModelBuilder6 Builder { get; private set; }
        public int ProjectHandle { get; private set; } = -1;
        public Guid ObjectGuid { get; private set; }

        public void Initialize(ILanguageModelBuilder6 lmb, int projectHandle, Guid objectGuid)
        {
            Builder = lmb ?? throw new ArgumentNullException("lmb");
            ProjectHandle = projectHandle;
            ObjectGuid = objectGuid;
        }

        ILanguageModelBuilder6 B => Builder ?? throw new InvalidOperationException("The builder helper is not initialized");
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
