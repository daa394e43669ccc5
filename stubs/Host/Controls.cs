// Stand-in for the host IDE: tree table view with its model, node, renderer and editor types (on a TreeView), and the file dialog helper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public interface ITreeTableNode
    {
        int ChildCount { get; }
        ITreeTableNode GetChild(int nIndex);
        object GetValue(int nColumnIndex);
    }

    public interface ITreeTableViewRenderer
    {
        string GetText(object value);
        Image GetImage(object value);
    }

    public interface ITreeTableViewEditor { }

    public class IconLabelTreeTableViewCellData
    {
        public IconLabelTreeTableViewCellData(Image image, string text) { Image = image; Text = text; }
        public Image Image { get; }
        public string Text { get; }
        public override string ToString() => Text;
    }

    public class IconLabelTreeTableViewRenderer : ITreeTableViewRenderer
    {
        public static IconLabelTreeTableViewRenderer NormalString { get; } = new IconLabelTreeTableViewRenderer();
        public string GetText(object value) => (value as IconLabelTreeTableViewCellData)?.Text ?? value?.ToString() ?? string.Empty;
        public Image GetImage(object value) => (value as IconLabelTreeTableViewCellData)?.Image;
    }

    public class IconTextBoxTreeTableViewEditor : ITreeTableViewEditor
    {
        public static IconTextBoxTreeTableViewEditor TextBox { get; } = new IconTextBoxTreeTableViewEditor();
    }

    // The view shows the first column only, by its renderer.
    public class TreeTableColumn
    {
        public ITreeTableViewRenderer Renderer { get; set; }
    }

    // Invisible root whose children are the model's root nodes.
    public class TreeTableSentinelNode : ITreeTableNode
    {
        internal readonly List<ITreeTableNode> Roots = new List<ITreeTableNode>();
        public int ChildCount => Roots.Count;
        public ITreeTableNode GetChild(int nIndex) => Roots[nIndex];
        public object GetValue(int nColumnIndex) => null;
    }

    public class TreeTableModel
    {
        public List<TreeTableColumn> Columns { get; } = new List<TreeTableColumn>();
        public TreeTableSentinelNode Sentinel { get; } = new TreeTableSentinelNode();
        public event EventHandler Changed;

        public void AddColumn(string caption, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, bool editable)
            => Columns.Add(new TreeTableColumn { Renderer = renderer });

        public void ClearRootNodes() { Sentinel.Roots.Clear(); Changed?.Invoke(this, EventArgs.Empty); }
        public void AddRootNode(ITreeTableNode node) { Sentinel.Roots.Add(node); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public abstract class AbstractTreeTableModel
    {
        protected AbstractTreeTableModel() { }
        public TreeTableModel UnderlyingModel { get; } = new TreeTableModel();
        public ITreeTableNode Sentinel => UnderlyingModel.Sentinel;
    }

    public class TreeTableViewNodeCollection : IEnumerable<TreeTableViewNode>
    {
        readonly List<TreeTableViewNode> _nodes;
        public TreeTableViewNodeCollection(IEnumerable<TreeTableViewNode> nodes) { _nodes = nodes.ToList(); }
        public int Count => _nodes.Count;
        public TreeTableViewNode this[int index] => _nodes[index];
        public IEnumerator<TreeTableViewNode> GetEnumerator() => _nodes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TreeTableViewNode
    {
        internal TreeTableViewNode(TreeTableView view, TreeNode treeNode, ITreeTableNode modelNode) { View = view; TreeNode = treeNode; ModelNode = modelNode; }
        public TreeTableView View { get; }
        public TreeNode TreeNode { get; }
        public ITreeTableNode ModelNode { get; }
        public TreeTableViewNodeCollection Nodes => TreeTableView.Wrap(TreeNode.Nodes);
        public bool Selected
        {
            get => View.Tree.SelectedNode == TreeNode;
            set
            {
                TreeNode before = View.Tree.SelectedNode;
                if (value) View.Tree.SelectedNode = TreeNode; else if (Selected) View.Tree.SelectedNode = null;
                if (!View.Tree.IsHandleCreated && before != View.Tree.SelectedNode) View.OnSelectionChanged();
            }
        }
        public void Focus(int column) { TreeNode.EnsureVisible(); View.Tree.Focus(); }
        public void Expand() => TreeNode.Expand();
        public override string ToString() => TreeNode.Text;
    }

    public class TreeTableView : UserControl
    {
        AbstractTreeTableModel _model;
        readonly ImageList _images = new ImageList { ColorDepth = ColorDepth.Depth32Bit };

        public TreeTableView()
        {
            Tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ImageList = _images, LabelEdit = false };
            Tree.AfterSelect += (s, e) => OnSelectionChanged();
            Controls.Add(Tree);
        }

        public TreeView Tree { get; }
        public event EventHandler SelectionChanged;
        internal void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);

        // The page sets these; the ones a TreeView has go to it, the others have no effect here.
        public bool AllowColumnReorder { set { } }
        public bool AutoRestoreSelection { set { } }
        public bool DoNotShrinkColumnsAutomatically { set { } }
        public bool ForceFocusOnClick { set { } }
        public bool GridLines { set { } }
        public bool ImmediateEdit { set { } }
        public bool KeepColumnWidthsAdjusted { set { } }
        public bool MultiSelect { set { } }
        public bool NoSearchStrings { set { } }
        public bool OnlyWhenFocused { set { } }
        public bool OpenEditOnDblClk { set { } }
        public bool ReadOnly { set { } }
        public bool Scrollable { set => Tree.Scrollable = value; }
        public bool ShowLines { set => Tree.ShowLines = value; }
        public bool ShowPlusMinus { set => Tree.ShowPlusMinus = value; }
        public bool ShowRootLines { set => Tree.ShowRootLines = value; }
        public bool ToggleOnDblClk { set { } }
        public int Indent { set => Tree.Indent = value; }
        public new BorderStyle BorderStyle { set => Tree.BorderStyle = value; }
        public ColumnHeaderStyle HeaderStyle { set { } }

        public AbstractTreeTableModel Model
        {
            get => _model;
            set
            {
                if (_model != null) _model.UnderlyingModel.Changed -= OnModelChanged;
                _model = value;
                if (_model != null) _model.UnderlyingModel.Changed += OnModelChanged;
                Rebuild();
            }
        }

        public TreeTableViewNodeCollection Nodes => Wrap(Tree.Nodes);
        public TreeTableViewNodeCollection SelectedNodes => new TreeTableViewNodeCollection(Tree.SelectedNode?.Tag is TreeTableViewNode n ? new[] { n } : new TreeTableViewNode[0]);
        public ITreeTableNode GetModelNode(TreeTableViewNode node) => node?.ModelNode;
        public void BeginUpdate() => Tree.BeginUpdate();
        public void EndUpdate() => Tree.EndUpdate();

        internal static TreeTableViewNodeCollection Wrap(TreeNodeCollection nodes) => new TreeTableViewNodeCollection(nodes.Cast<TreeNode>().Select(t => (TreeTableViewNode)t.Tag));

        void OnModelChanged(object sender, EventArgs e) => Rebuild();

        void Rebuild()
        {
            Tree.BeginUpdate();
            try
            {
                Tree.Nodes.Clear();
                _images.Images.Clear();
                if (_model != null)
                    Add(Tree.Nodes, _model.Sentinel);
            }
            finally { Tree.EndUpdate(); }
        }

        void Add(TreeNodeCollection target, ITreeTableNode parent)
        {
            ITreeTableViewRenderer renderer = _model.UnderlyingModel.Columns.FirstOrDefault()?.Renderer ?? IconLabelTreeTableViewRenderer.NormalString;
            for (int i = 0; i < parent.ChildCount; i++)
            {
                ITreeTableNode child = parent.GetChild(i);
                object value = child.GetValue(0);
                var tn = new TreeNode(renderer.GetText(value));
                Image image = renderer.GetImage(value);
                if (image != null)
                {
                    _images.Images.Add(image);
                    tn.ImageIndex = tn.SelectedImageIndex = _images.Images.Count - 1;
                }
                tn.Tag = new TreeTableViewNode(this, tn, child);
                target.Add(tn);
                Add(tn.Nodes, child);
            }
        }
    }
}

namespace PELTELOR.ElreVia.Controls.Common
{
    // Remembers the directory of a file dialog per dialog type.
    public static class FileDialogHelper
    {
        static readonly Dictionary<Guid, string> s_directories = new Dictionary<Guid, string>();

        public static void RestoreState(FileDialog dialog, Guid dialogType)
        {
            if (s_directories.TryGetValue(dialogType, out string dir))
                dialog.InitialDirectory = dir;
        }

        public static void StoreState(FileDialog dialog, Guid dialogType)
        {
            if (!string.IsNullOrEmpty(dialog.FileName))
                s_directories[dialogType] = Path.GetDirectoryName(dialog.FileName);
        }
    }
}
