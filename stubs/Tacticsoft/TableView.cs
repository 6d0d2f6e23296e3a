// Stand-in for Tacticsoft TableView (table view plug-in), as modified by the game: cells carry SetData overloads
// for the game's own models. Built into the game's project, not Stubs. ReloadData asks the data source for the
// rows and a cell for each, keeps them as children in row order, and hands the previous cells back through
// GetReusableCell. Nothing is laid out beyond stacking the cells by their heights.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Tacticsoft
{
    public interface ITableViewDataSource
    {
        int GetNumberOfRowsForTableView(TableView tableView);
        float GetHeightForRowInTableView(TableView tableView, int row);
        TableViewCell GetCellForRowInTableView(TableView tableView, int row);
    }

    public class TableViewCell : MonoBehaviour
    {
        /// <summary>Cells with the same identifier are reused for one another.</summary>
        public virtual string reuseIdentifier { get { return GetType().Name; } }

        public virtual void SetData(MProfile profile) { }
        public virtual void SetData(MChatMsg message) { }
        public virtual void SetData(MChatSession session) { }
        public virtual void SetData(List<MProfile> profiles) { }
    }

    public class TableView : MonoBehaviour
    {
        ITableViewDataSource source;
        bool requiresReload;
        readonly Dictionary<int, TableViewCell> cells = new Dictionary<int, TableViewCell>();
        readonly Dictionary<string, List<TableViewCell>> reusable = new Dictionary<string, List<TableViewCell>>();

        /// <summary>Setting it reloads the table in the next Update, as the plug-in does.</summary>
        public ITableViewDataSource dataSource
        {
            get { return source; }
            set
            {
                source = value;
                requiresReload = true;
            }
        }

        /// <summary>The scroll offset from the top; kept as set (nothing is scrolled).</summary>
        public float scrollY { get; set; }

        void Awake()
        {
            // the plug-in's table view requires a ScrollRect on its object
            if (GetComponent<ScrollRect>() == null) gameObject.AddComponent<ScrollRect>();
        }

        void Update()
        {
            if (requiresReload) ReloadData();
        }

        public void ReloadData()
        {
            requiresReload = false;
            foreach (var cell in cells.Values) Recycle(cell);
            cells.Clear();
            if (source == null) return;
            int rows = source.GetNumberOfRowsForTableView(this);
            float y = 0f;
            // Every row gets a cell, whether in view or not, unlike the plug-in, which asks only
            // for the rows in view.
            for (int row = 0; row < rows; row++)
            {
                float height = source.GetHeightForRowInTableView(this, row);
                var cell = source.GetCellForRowInTableView(this, row);
                if (cell == null) continue;
                cell.transform.SetParent(transform, false);
                cell.transform.SetSiblingIndex(row);
                var rt = cell.transform as RectTransform;
                if (rt != null)
                {
                    rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -y);
                }
                y += height;
                cell.gameObject.SetActive(true);
                cells[row] = cell;
            }
            // cells not reused stay in the pool, hidden
            foreach (var pool in reusable.Values)
                foreach (var cell in pool)
                    if (cell != null) cell.gameObject.SetActive(false);
        }

        /// <summary>A kept cell of this identifier from the previous load, or null.</summary>
        public TableViewCell GetReusableCell(string reuseIdentifier)
        {
            if (!reusable.TryGetValue(reuseIdentifier ?? "", out var pool)) return null;
            pool.RemoveAll(c => c == null);
            if (pool.Count == 0) return null;
            var cell = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
            return cell;
        }

        /// <summary>The cell shown for the row, or null.</summary>
        public TableViewCell GetCellAtRow(int row)
        {
            return cells.TryGetValue(row, out var cell) && cell != null ? cell : null;
        }

        void Recycle(TableViewCell cell)
        {
            if (cell == null) return;
            string id = cell.reuseIdentifier ?? "";
            if (!reusable.TryGetValue(id, out var pool)) reusable[id] = pool = new List<TableViewCell>();
            if (!pool.Contains(cell)) pool.Add(cell);
        }
    }
}
