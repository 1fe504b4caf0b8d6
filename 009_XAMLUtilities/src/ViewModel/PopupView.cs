using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Input;
using XAMLUtilities.Attributes;
using XAMLUtilities.Commands;
using XAMLUtilities.Controls;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
    public class PopupView: DefaultView
    {
        public PopupView()
            : base()
        {
        }

        public PopupView(object model)
            : base(model)
        {
        }

        public object WindowStyleKey
        {
            get { return WindowStyleKeyProperty.GetPropertyValue(this, ref _WindowStyleKey); }
            set { WindowStyleKeyProperty.UpdatePropertyValue(this, ref _WindowStyleKey, value); }
        }
        object _WindowStyleKey;

        static public PropertyUpdatePropertyData WindowStyleKeyProperty
            = PropertyUpdateData.GetPropertyUpdateData(typeof(PopupView), "WindowStyleKey");

        [OwnedObject]
        public CommandView CloseCommand
        {
            get 
            {
                // Created on first read and assigned through the property setter so the change is
                // raised and the command is owned like any other value.
                if (closeCommand == null)
                {
                    CloseCommand
                        = new CommandView(ApplicationCommands.Close)
                        {
                            Name = String.Empty,
                            Icon = new IconView(CloseCommandIconKey)
                        }
                        ;
                }
                return closeCommand; 
            }
            set { this.UpdatePropertyValue("CloseCommand", ref closeCommand, value); }
        }
        CommandView closeCommand;

        public static ResourceKey CloseCommandIconKey = new ComponentResourceKey(typeof(PopupView), 0);

        public SizeToContent SizeToContent
        {
            get { return sizeToContent; }
            set { this.UpdatePropertyValue("SizeToContent", ref sizeToContent, value); }
        }
        SizeToContent sizeToContent;
    }

    /// <summary>
    /// A help popup that appears at most once per run per ViewID, and never again once the user
    /// hides it.
    /// </summary>
    public class InfoPopupView: PopupView
    {
        /// <summary>
        /// Gets or sets the <see cref="ResourceManager"/> used to resolve "ViewID"s to
        /// the content of a popup notification.
        /// </summary>
        public static ResourceManager InfoPopupResourceManager = null;

        /// <summary>
        /// Gets or sets the <see cref="ResourceManager"/> used to resolve "ViewID"s to
        /// the content of a popup notification's title.
        /// </summary>
        public static ResourceManager InfoPopupTitleResourceManager = null;

        /// <summary>
        /// Contains 'ViewID's' which indicates if the message content has already been 
        /// displayed during the application's run-time.
        /// </summary>
        static Dictionary<string, bool> popupsThatHaveAlreadyBeenShown = new Dictionary<string, bool>();


        public InfoPopupView()
            : this(null)
        {
        }

        public InfoPopupView(object model)
            : base(model)
        {
        }

        public CommandView CloseAndHideCommand
        {
            get 
            {
                if (closeAndHideCommand == null)
                {
                    // Hiding is recorded before closing so the dialog callback in ShowInfoPopup
                    // already sees DontShowAgain set.
                    DelegateCommand command = new DelegateCommand()
                    {
                        Name = "Don't show again",
                        Execute = 
                            delegate(object p)
                            {
                                this.DontShowAgain = true;
                                CloseCommand.Model.Execute(p);
                            }
                    };
                    
                    CloseAndHideCommand = new CommandView(command);
                }
                return closeAndHideCommand; 
            }
            set { this.UpdatePropertyValue("CloseAndHideCommand", ref closeAndHideCommand, value); }
        }
        CommandView closeAndHideCommand;

        /// <summary>
        /// Gets or sets a value indicating if the message content can be shown again.
        /// </summary>
        public bool DontShowAgain
        {
            get { return dontShowAgain; }
            set { this.UpdatePropertyValue("DontShowAgain", ref dontShowAgain, value); }
        }

        bool dontShowAgain;
        
        /// <summary>
        /// Shows the informational popup associated with the view's ViewID, unless it has
        /// already been shown during this run or the user chose not to see it again.
        /// </summary>
        /// <param name="info">The <see cref="IViewModel"/> object which contains content to display.</param>
        public static void ShowInfoPopup(IViewModel info)
        {
            string viewID = info.ViewID;
            if (InfoPopupResourceManager == null
                || viewID == null
                || popupsThatHaveAlreadyBeenShown.ContainsKey(viewID))
            {
                // We don't have a ResourceManager attached, a ViewID to resolve
                // to some resource, or we have already shown this popup one time,
                // so we are done - don't show anything.

                return;
            }

            if (InfoPopupResourceManager.GetObject(viewID) == null)
            {
                // If there is no content to show, don't try to show it.
                return;
            }

            // Remember that we will have 'shown' the messgage already.
            popupsThatHaveAlreadyBeenShown.Add(viewID, true);

            // Check if the user wants to hide it indefinitely - if they 
            // do, don't show it.

            if (Properties.Settings.Default.HiddenInfoPopups == null)
            {
                // The user setting starts out null when never saved, so it is created before
                // Contains and Add are used on it.
                Properties.Settings.Default.HiddenInfoPopups = new System.Collections.Specialized.StringCollection();
            }

            if (Properties.Settings.Default.HiddenInfoPopups.Contains(viewID))
            {
                return;
            }

            InfoPopupView infoPopup = new InfoPopupView();
            infoPopup.Model = new ResourceRtfView()
            {
                ResourceManager = InfoPopupResourceManager,
                ResourceName = viewID
            };

            // Since we don't know the ResourceManager that will be used
            // to look-up the title, it can be null, in which case we will
            // just leave it in its (empty) string form.

            if (InfoPopupTitleResourceManager != null)
            {
                // GetString returns null for a missing title resource, leaving the popup without a
                // name.
                infoPopup.Name = InfoPopupTitleResourceManager.GetString(viewID);
            }

            PopupWindow.ShowDialog(infoPopup,
                delegate(bool? result)
                {
                    if (infoPopup.DontShowAgain)
                    {
                        // Persisted immediately so the choice survives a restart.
                        Properties.Settings.Default.HiddenInfoPopups.Add(viewID);
                        Properties.Settings.Default.Save();
                    }
                }
            );
        }
    }

    public class PromptPopupView: PopupView
    {
        public PromptPopupView()
        {
        }

        public PromptPopupView(object model)
            : base(model)
        {
        }

        public CommandView Yes
        {
            get
            {
                if (yes == null)
                {
                    // Closing with true as the parameter lets the dialog result read as yes, and
                    // Enter triggers it.
                    Yes =
                        new CommandView(ApplicationCommands.Close)
                        {
                            Parameter = true,
                            IsDefault = true
                        };
                }
                return yes;
            }
            set { this.UpdatePropertyValue("Yes", ref yes, value); }
        }
        CommandView yes;

        public CommandView No
        {
            get
            {
                if (no == null)
                {
                    // Closing with false gives a no result; IsCancel stays off, so Escape is not
                    // mapped to this button.
                    No =
                        new CommandView(ApplicationCommands.Close)
                        {
                            Parameter = false,
                            IsCancel = false
                        };
                }
                return no;
            }
            set { this.UpdatePropertyValue("No", ref no, value); }
        }
        CommandView no;

        /// <summary>
        /// Result is true for yes, false for no, and null for cancel or any other close.
        /// </summary>
        public static bool? ShowPrompt(string title, string prompt, string yes, string no, string cancel)
        {
            return ShowPrompt(title, new StringView(prompt), yes, no, cancel);
        }

        public static bool? ShowPrompt(string title, object prompt, string yes, string no, string cancel)
        {
           PromptPopupView view = SetupPrompt(title, prompt, yes, no, cancel);

            return PopupWindow.ShowDialog(view);
            }

        public static void ShowPrompt(string title, string prompt, string yes, string no, string cancel, Action<bool?> action)
        {
            ShowPrompt(title, new StringView(prompt), yes, no, cancel, action);

        }

        public static void ShowPrompt(string title, object prompt, string yes, string no, string cancel, Action<bool?> action)
        {
            PromptPopupView view = SetupPrompt(title, prompt, yes, no, cancel);

            PopupWindow.ShowDialog(view, action);
        }

        public static PromptPopupView SetupPrompt(string title, object prompt, string yes, string no, string cancel)
        {
            PromptPopupView view = new PromptPopupView(prompt)
            {
                Name = title,
            };

            // The window grows to fit the prompt text and buttons in both directions.
            view.SizeToContent = SizeToContent.WidthAndHeight;

            InitializeCommand(view.Yes, yes);
            InitializeCommand(view.No, no);
            // The cancel command is created fresh and not kept on the view, so the cancel text set
            // here is not exposed through the view.
            InitializeCommand(new CommandView(ApplicationCommands.Close), cancel);

            return view;
        }

        static void InitializeCommand(CommandView command, string text)
        {
            if (text != null)
            {
                // A null label hides its button rather than showing it blank; an empty string
                // still shows it.
                command.Description = command.Name = text;
            }
            else
            {
                command.Visibility = Visibility.Collapsed;
            }
        }
    }
}
