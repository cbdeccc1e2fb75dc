// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI): RadListView's items, columns and event types.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using Telerik.WinControls.Data;
using Telerik.WinControls.Enumerations;

namespace Telerik.WinControls.UI
{
    public enum ListViewType
    {
        DetailsView
    }

    /// <summary>
    /// One row of a RadListView, bound to one object of its DataSource.
    /// </summary>
    public class ListViewDataItem
    {
        private ToggleState _checkState;
        private bool _enabled = true;
        private Image _image;

        internal ListViewDataItem(object dataBoundItem)
        {
            DataBoundItem = dataBoundItem;
        }

        public object DataBoundItem { get; }

        /// <summary>
        /// A change raises the list's ItemCheckedChanged.
        /// </summary>
        public ToggleState CheckState
        {
            get { return _checkState; }
            set
            {
                if (_checkState != value)
                {
                    _checkState = value;
                    Owner?.OnItemCheckedChanged(this);
                }
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                Owner?.RefreshView();
            }
        }

        public Image Image
        {
            get { return _image; }
            set
            {
                _image = value;
                Owner?.RefreshView();
            }
        }

        /// <summary>
        /// The bound object's property of that name; setting it writes the property and repaints.
        /// </summary>
        public object this[string columnName]
        {
            get { return BindingHelper.GetValue(DataBoundItem, columnName); }
            set
            {
                DataBoundItem.GetType().GetProperty(columnName).SetValue(DataBoundItem, value, null);
                Owner?.RefreshView();
            }
        }

        internal RadListView Owner { get; set; }

        internal string GetText(string columnName)
        {
            return Convert.ToString(this[columnName]) ?? "";
        }
    }

    public class ListViewDetailColumn
    {
        private bool _visible = true;
        private float _width = 100;

        internal ListViewDetailColumn(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                Owner?.RefreshView();
            }
        }

        public float Width
        {
            get { return _width; }
            set
            {
                _width = value;
                Owner?.RefreshView();
            }
        }

        public float MinWidth { get; set; }

        public float MaxWidth { get; set; }

        internal RadListView Owner { get; set; }
    }

    public class ListViewColumnCollection : Collection<ListViewDetailColumn>
    {
        private readonly RadListView _owner;

        internal ListViewColumnCollection(RadListView owner)
        {
            _owner = owner;
        }

        public ListViewDetailColumn this[string name]
        {
            get
            {
                foreach (var column in this)
                {
                    if (column.Name == name)
                    {
                        return column;
                    }
                }

                return null;
            }
        }

        protected override void InsertItem(int index, ListViewDetailColumn item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
        }
    }

    public class ListViewDataItemCollection : Collection<ListViewDataItem>
    {
        private readonly RadListView _owner;

        internal ListViewDataItemCollection(RadListView owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, ListViewDataItem item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.Owner = null;
            }

            base.ClearItems();
            _owner.RefreshView();
        }
    }

    public class ListViewToggleElement
    {
        public bool ReadOnly { get; set; }

        public bool Enabled { get; set; } = true;

        public Color BackColor { get; set; } = Color.White;
    }

    /// <summary>
    /// A row as it is about to be drawn; Enabled false greys it and locks its check box.
    /// </summary>
    public class ListViewVisualItem
    {
        internal ListViewVisualItem(ListViewDataItem data)
        {
            Data = data;
            Enabled = data.Enabled;
        }

        public ListViewDataItem Data { get; }

        public bool Enabled { get; set; }

        public ListViewToggleElement ToggleElement { get; } = new ListViewToggleElement();
    }

    public class DetailListViewCellElement
    {
        internal DetailListViewCellElement(ListViewDetailColumn column)
        {
            Data = column;
        }

        public ListViewDetailColumn Data { get; }

        public string Text { get; set; }

        public Image Image { get; set; }
    }

    public class DetailListViewDataCellElement : DetailListViewCellElement
    {
        internal DetailListViewDataCellElement(ListViewDataItem row, ListViewDetailColumn column)
            : base(column)
        {
            Row = row;
            Text = row.GetText(column.Name);
        }

        public ListViewDataItem Row { get; }

        public string ToolTipText { get; set; }

        public ContentAlignment TextAlignment { get; set; } = ContentAlignment.MiddleLeft;

        public ContentAlignment ImageAlignment { get; set; } = ContentAlignment.MiddleLeft;
    }

    public class ListViewItemEventArgs : EventArgs
    {
        public ListViewItemEventArgs(ListViewDataItem item)
        {
            Item = item;
        }

        public ListViewDataItem Item { get; }
    }

    public class ListViewVisualItemEventArgs : EventArgs
    {
        public ListViewVisualItemEventArgs(ListViewVisualItem visualItem)
        {
            VisualItem = visualItem;
        }

        public ListViewVisualItem VisualItem { get; }
    }

    public class ListViewCellFormattingEventArgs : EventArgs
    {
        public ListViewCellFormattingEventArgs(DetailListViewCellElement cellElement)
        {
            CellElement = cellElement;
        }

        public DetailListViewCellElement CellElement { get; }
    }

    public delegate void ListViewItemEventHandler(object sender, ListViewItemEventArgs e);

    public delegate void ListViewVisualItemEventHandler(object sender, ListViewVisualItemEventArgs e);

    public delegate void ListViewCellFormattingEventHandler(object sender, ListViewCellFormattingEventArgs e);
}
