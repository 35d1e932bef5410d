/*
 * Shows a folder listing as rows, each with a small white marker and a blue label holding the
 * entry name. Setting FileAdress fills the list once from the file manager, and Render redraws
 * every stored entry on each frame.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using ValraVo.Graphics.GUI;
using static SharpDepend.Manager;
using System.Collections.Generic;

namespace ValraVo.Graphics.Components
{
    public class FileTree : Panel
    {
        private string _fileAdress;

        private Panel m_filePanel;
        private Label m_fileLabel;
        /// <summary>
        /// Filled only by the FileAdress setter; it stays empty when the path does not exist.
        /// </summary>
        private List<string> m_files = new List<string>();

        public string FileAdress
        {
            get
            {
                return _fileAdress;
            }
            set
            {
                // The old list is cleared first, so a missing path leaves the tree empty while
                // FileAdress still stores the new value.
                m_files.Clear();
                if (SharpDepend.Manager.FileManager.PathExist(value, false))
                {
                    m_files.AddRange(SharpDepend.Manager.FileManager.ListFolders(value));
                }
                _fileAdress = value;
            }
        }

        public FileTree(BasicGuiManager engineCore) : base(engineCore)
        {
            BackgroundColor = Color.Black;
            // One marker panel and one label are shared by all rows; Render moves them and renders
            // them once per entry.
            m_filePanel = new Panel(engineCore);
            m_filePanel.BackgroundColor = Color.White;
            m_fileLabel = new Label(engineCore);
            m_fileLabel.BackgroundColor = Color.Blue;
        }

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            base.Render(canvas, parent);
            // Rows are rendered against this control's clipped region, so their X and Y are
            // relative to the tree.
            var calculated = CalculateIntersection(this, parent);

            for (int i = 0; i < m_files.Count; i++)
            {
                m_filePanel.X = 5;
                // Rows are 20 units apart: entry 0 at y 5, entry 1 at y 25, and so on, with the
                // label 20 units right of the marker.
                m_filePanel.Y = 5 + 20 * i;
                m_filePanel.Width = 10;
                m_filePanel.Height = 15;
                m_filePanel.Render(canvas, calculated);

                m_fileLabel.X = 25;
                m_fileLabel.Y = 5 + 20 * i;
                m_fileLabel.Width = 10;
                m_fileLabel.Height = 15;
                // The label text is replaced on every row of every frame, since the same label
                // draws every entry.
                m_fileLabel.SetText(m_files[i]);
                m_fileLabel.Render(canvas, calculated);
            }
        }
    }
}
