/*
 * Edits the geocode workflow's association options (its DataContext is the association data):
 * start the workflow on finish, and whether to create a task for reviewing address match
 * candidates, with its title, description, due date and the user it is assigned to. The user
 * typed in is checked against the site through the client object model before it is kept.
 */
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint.Client;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [TemplatePart(Name = PART_CREATETASKPANEL, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = PART_ASSIGNTOTEXTBOX, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_CHECKUSERBUTTON, Type = typeof(System.Windows.Controls.Primitives.ButtonBase))]
    public class WorkflowOptionsControl : Control
    {
        private const string PART_CREATETASKPANEL = "CreateTaskPanel";
        private const string PART_ASSIGNTOTEXTBOX = "AssignToTextBox";
        private const string PART_CHECKUSERBUTTON = "CheckUserButton";

        private FrameworkElement createTaskPanel;
        private TextBox assignToTextBox;
        private bool showCreateTask = true;

        /// <summary>
        /// The site whose users a task can be assigned to.
        /// </summary>
        public string SiteUrl { get; set; }

        public Panel RootVisual { get; set; }

        /// <summary>
        /// Whether the review task options are offered.
        /// </summary>
        public bool ShowCreateTask
        {
            get { return showCreateTask; }
            set
            {
                showCreateTask = value;
                updateCreateTaskVisibility();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowOptionsControl"/> class.
        /// </summary>
        public WorkflowOptionsControl()
        {
            DefaultStyleKey = typeof(WorkflowOptionsControl);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            createTaskPanel = GetTemplateChild(PART_CREATETASKPANEL) as FrameworkElement;
            assignToTextBox = GetTemplateChild(PART_ASSIGNTOTEXTBOX) as TextBox;
            var checkUserButton = GetTemplateChild(PART_CHECKUSERBUTTON) as System.Windows.Controls.Primitives.ButtonBase;
            if (checkUserButton != null)
            {
                checkUserButton.Click -= CheckUserButton_Click;
                checkUserButton.Click += CheckUserButton_Click;
            }
            updateCreateTaskVisibility();
        }

        private void updateCreateTaskVisibility()
        {
            if (createTaskPanel != null)
                createTaskPanel.Visibility = showCreateTask ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CheckUserButton_Click(object sender, RoutedEventArgs e)
        {
            var associationData = DataContext as GeocodeWorkflowAssociationData;
            string logonName = assignToTextBox != null ? assignToTextBox.Text : null;
            if (string.IsNullOrWhiteSpace(logonName))
            {
                MessageBox.Show(LocalizableStrings.PleaseEnterSearchTerm, LocalizableStrings.InvalidEntryCaption, MessageBoxButton.OK);
                return;
            }

            var clientContext = new ClientContext(SiteUrl);
            User user = clientContext.Web.EnsureUser(logonName.Trim());
            clientContext.Load(user, u => u.Title, u => u.LoginName, u => u.Email);
            clientContext.ExecuteQueryAsync(
                (o, args) => Dispatcher.BeginInvoke(() =>
                {
                    var entity = new UserEntity { Name = user.Title, LoginName = user.LoginName, Title = user.Title, Email = user.Email };
                    if (associationData != null)
                        associationData.User = entity;
                    if (assignToTextBox != null)
                        assignToTextBox.Text = entity.LoginName;
                    MessageBox.Show(LocalizableStrings.UserVerifiedSuccessfully, LocalizableStrings.PeoplePickerTitle, MessageBoxButton.OK);
                }),
                (o, args) => Dispatcher.BeginInvoke(() =>
                    MessageBox.Show(LocalizableStrings.NoExactMatch, LocalizableStrings.NoExactMatchCaption, MessageBoxButton.OK)));
        }
    }
}
