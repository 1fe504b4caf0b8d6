/*
 * Owns one character's rules workspace together with the viewer windows open on it. A sheet either
 * creates a fresh workspace and initialises its database, or wraps an existing workspace along
 * with update and save callbacks. Blank creation and loading both reset the workspace first, then
 * push the new state to every open window through UpdateAllWindows. Each window gets a Closed
 * handler when it opens, which keeps the window list in step as windows close. That same list
 * drives activation, refresh and closing of all windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows.Controls;
using System.Xml.Linq;

using D20RulesEngine;

namespace CharTracker
{
    [Serializable]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    [Serializable]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public class CharacterSheet
    {
        #region Const Strings and Enums
        public const string WindowTitleString = "D&D4E Character Viewer - ";
        private const string DD4E_SYSTEM = "D&D4E";

        /// <summary>
        /// Shared by every sheet in the process, so unnamed characters receive 1, 2, 3 and so on in
        /// the order their names are first requested.
        /// </summary>
        static int m_nextUnnamedID = 1;
        public enum LayoutStyle
        {
            Custom = 0,
            Portrait,
            Landscape,

            MaxLayoutStyles
        };

        public enum OrientationStyle
        {
            Horizontal = 0,
            Vertical,
            HorizontalWrap,

            MaxOrientationStyles
        };

        public enum PageStyle
        {
            Unset = 0,
            PortraitPage1,
            PortraitPage2,
            CustomPortrait,
            LandscapePage1,
            LandscapePage2,
            CustomLandscape,
            PowerCards,

            MaxPageStyles
        };
        #endregion

        public delegate void Update(bool quickUpdate);
        public Update stored_update;

        public delegate void DoSave();
        public DoSave stored_save;

        public string CharacterName
        {
            get
            {
                string retVal = m_workspace.GetTextString("Name");
                if (false == String.IsNullOrEmpty(retVal))
                {
                    return retVal;
                }
                // Each sheet draws its number once, on first need, and keeps it, so the label
                // stays stable across calls. The first unnamed sheet gets no number; the second
                // one asked for reads "(unnamed character 2)".
                if (m_unnamedID == 0)
                    m_unnamedID = m_nextUnnamedID++;
                if (m_unnamedID == 1)
                    return "(unnamed character)";
                else
                    return "(unnamed character " + m_unnamedID + ")";
            }
        }

        private D20Workspace m_workspace = null;
        public D20Workspace Workspace { get { return m_workspace; } }
        private List<CharTrackerWindow> m_windows = null;
        private int m_unnamedID = 0;

        public CharacterSheet()
        {
            m_windows = new List<CharTrackerWindow>();
            m_workspace = new D20Workspace(DD4E_SYSTEM);
            m_workspace.InitDatabase();
        }
        
        public CharacterSheet(D20Workspace ws, Update u, DoSave ds)
        {
            m_windows = new List<CharTrackerWindow>();
            m_workspace = ws;
            stored_update = u;
            stored_save = ds;
            UpdateAllWindows();
        }

        public void CreateBlankCharacter()
        {
            Workspace.Reset();
            Workspace.LevelUp(1);
            UpdateAllWindows();
        }

        /// <summary>
        /// Returns an empty string on success and a message on failure, falling back to a generic
        /// message when the workspace reports none. The reset comes first so that loading starts
        /// from an empty workspace rather than on top of the previous character.
        /// </summary>
        public string LoadCharacter(string filename)
        {
            Workspace.Reset();
            if (!Workspace.Load(filename))
            {
                string error = Workspace.Error();
                if (error == "")
                    error = "Error loading character file";
                return error;
            }
            Workspace.Update();
            UpdateAllWindows();
            return string.Empty;
        }

        private void OpenWindow(LayoutStyle layout)
        {
            CharTrackerWindow window = new CharTrackerWindow(m_workspace, this);
            window.Title = WindowTitleString + CharacterName;
            // Without this handler, closed windows would stay in m_windows and keep receiving
            // UpdateCharSheet calls.
            window.Closed += CharTrackerWindowClosed;
            window.Show();
            window.Activate();
            m_windows.Add(window);
        }

        public void OpenWindow()
        {
            OpenWindow(LayoutStyle.Portrait);
        }

        // find window, remove from list
        private void CharTrackerWindowClosed(object sender, EventArgs e)
        {
            CharTrackerWindow window = sender as CharTrackerWindow;
            // List.Remove drops only the first match, so the loop clears every entry if the same
            // window was added more than once.
            while (m_windows.Contains(window))
                m_windows.Remove(window);
        }

        public void ActivateWindow()
        {
            if (m_windows.Count > 0)
            {
                // Brings the oldest window that is still open to the front; with none open, a new
                // portrait window is created instead.
                m_windows[0].Activate();
            }
            else
            {
                OpenWindow();
            }
        }

        public void UpdateAllWindows(bool isNewChar)
        {
            foreach (CharTrackerWindow window in m_windows)
            {
                window.UpdateCharSheet(isNewChar);
            }
        }

        public void UpdateAllWindows()
        {
            UpdateAllWindows(false);
        }

        public void CloseAllWindows()
        {
            // Iterates over a copy because each Close raises Closed, whose handler removes the
            // window from m_windows. Enumerating the live list while it shrinks would throw.
            foreach (CharTrackerWindow window in m_windows.ToList())
            {
                window.Close();
            }
        }
    }
}
