using System.CodeDom.Compiler;
using Microsoft.UI.Xaml;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void Connect(int connectionId, object target)
    {
        switch(connectionId)
        {
            case 2:
                {
                    this.RootGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.RootGrid).Loaded += this.RootGrid_Loaded;
                }
                break;
            case 3:
                {
                    this.TitleBar = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 4:
                {
                    this.Navigation = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationView>(target);
                    this.Navigation.SelectionChanged += this.Navigation_SelectionChanged;
                }
                break;
            case 5:
                {
                    this.AssistantButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AssistantButton).Click += this.AssistantButton_Click;
                    ((global::Microsoft.UI.Xaml.UIElement)this.AssistantButton).Tapped += this.AssistantButton_Tapped;
                }
                break;
            case 6:
                {
                    this.AssistantPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 7:
                {
                    this.AssistantTourOverlay = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.AssistantTourOverlay).SizeChanged += this.AssistantTourOverlay_SizeChanged;
                }
                break;
            case 8:
                {
                    this.ShutdownOverlay = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 9:
                {
                    this.ShutdownOverlayContent = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 10:
                {
                    this.AssistantTourCanvas = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Canvas>(target);
                }
                break;
            case 11:
                {
                    this.AssistantTourDimTop = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 12:
                {
                    this.AssistantTourDimLeft = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 13:
                {
                    this.AssistantTourDimRight = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 14:
                {
                    this.AssistantTourDimBottom = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 15:
                {
                    this.AssistantTourTargetHighlight = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 16:
                {
                    this.AssistantTourPointerLine = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Line>(target);
                }
                break;
            case 17:
                {
                    this.AssistantTourTargetBubble = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 18:
                {
                    this.AssistantTourImage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                }
                break;
            case 19:
                {
                    this.AssistantTourCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 20:
                {
                    this.AssistantTourCardBodyScrollViewer = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                }
                break;
            case 21:
                {
                    this.AssistantTourProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 22:
                {
                    this.AssistantTourBackButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AssistantTourBackButton).Click += this.AssistantTourBackButton_Click;
                }
                break;
            case 23:
                {
                    this.AssistantTourSkipButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AssistantTourSkipButton).Click += this.AssistantTourSkipButton_Click;
                }
                break;
            case 24:
                {
                    this.AssistantTourNextButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AssistantTourNextButton).Click += this.AssistantTourNextButton_Click;
                }
                break;
            case 25:
                {
                    this.AssistantTourMessage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 26:
                {
                    this.AssistantTourHint = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 27:
                {
                    this.AssistantTourTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 28:
                {
                    this.AssistantTourTargetTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 29:
                {
                    this.AssistantTourTargetText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 30:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element30 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element30).Click += this.AssistantTourRestartButton_Click;
                }
                break;
            case 31:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element31 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element31).Click += this.AssistantOpenOverviewButton_Click;
                }
                break;
            case 32:
                {
                    this.AssistantQuestionBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 33:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element33 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element33).Click += this.AssistantSendButton_Click;
                }
                break;
            case 34:
                {
                    this.AssistantReplyTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 35:
                {
                    this.AssistantReplyText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 36:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element36 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element36).Click += this.AssistantClosePanel_Click;
                }
                break;
            case 37:
                {
                    this.AssistantPanelImage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                }
                break;
            case 38:
                {
                    this.AssistantButtonImage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                }
                break;
            case 39:
                {
                    this.LastUpdatedText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 40:
                {
                    this.ScanStatusDot = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                }
                break;
            case 41:
                {
                    this.ScanStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 42:
                {
                    this.OverviewPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 43:
                {
                    this.HardwarePage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 44:
                {
                    this.PerformancePage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 45:
                {
                    this.PowerPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 46:
                {
                    this.StoragePage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 47:
                {
                    this.GpuPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 48:
                {
                    this.PciePage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 49:
                {
                    this.ServicesPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 50:
                {
                    this.UpdatesPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 51:
                {
                    this.RepairPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 52:
                {
                    this.TimelinePage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 53:
                {
                    this.NetworkPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 54:
                {
                    this.SecurityPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 55:
                {
                    this.StartupPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 56:
                {
                    this.ReliabilityPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 57:
                {
                    this.DumpsPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 58:
                {
                    this.SupportPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 59:
                {
                    this.RemotePage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 60:
                {
                    this.PluginsPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 61:
                {
                    this.AboutPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 62:
                {
                    this.EventsPage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 63:
                {
                    this.LoadingOverlay = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 64:
                {
                    this.StartupAssistantImage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                }
                break;
            case 65:
                {
                    this.StartupStepInterfaceStateText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 66:
                {
                    this.StartupStepCollectorsStateText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 67:
                {
                    this.StartupStepModulesStateText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 68:
                {
                    this.StartupProgressBar = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressBar>(target);
                }
                break;
            case 69:
                {
                    this.StartupProgressDetailText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 70:
                {
                    this.LoadingText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 71:
                {
                    this.StartupProgressPercentText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 72:
                {
                    this.EventsContentGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 73:
                {
                    this.EventsHeaderPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 74:
                {
                    this.EventsFilterPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 75:
                {
                    this.EventListCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 76:
                {
                    this.EventDetailCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 77:
                {
                    this.EventDetailTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 78:
                {
                    this.EventDetailMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 79:
                {
                    this.EventDetailScrollViewer = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                }
                break;
            case 80:
                {
                    this.EventDetailMessage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 81:
                {
                    this.EventList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.EventList).SelectionChanged += this.EventList_SelectionChanged;
                }
                break;
            case 82:
                {
                    global::Microsoft.UI.Xaml.Controls.Expander element82 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Expander)element82).Expanding += this.EventGroupExpander_Expanding;
                }
                break;
            case 84:
                {
                    this.EventScopeFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.EventScopeFilter).SelectionChanged += this.EventFilter_Changed;
                }
                break;
            case 85:
                {
                    this.EventSeverityFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.EventSeverityFilter).SelectionChanged += this.EventFilter_Changed;
                }
                break;
            case 86:
                {
                    this.EventSearchBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    this.EventSearchBox.TextChanged += this.EventFilter_Changed;
                }
                break;
            case 87:
                {
                    this.EventVisibleBadge = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 88:
                {
                    this.EventWarningBadge = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 89:
                {
                    this.EventMiscBadge = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 90:
                {
                    this.EventCriticalBadge = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 91:
                {
                    this.EventProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 92:
                {
                    this.RefreshEventsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshEventsButton).Click += this.RefreshEventsButton_Click;
                }
                break;
            case 93:
                {
                    this.ExportEventsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ExportEventsButton).Click += this.ExportEventsButton_Click;
                }
                break;
            case 94:
                {
                    this.CopyEventButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CopyEventButton).Click += this.CopyEventButton_Click;
                }
                break;
            case 95:
                {
                    this.AboutOwnershipCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 96:
                {
                    this.AboutRightsCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 97:
                {
                    this.AboutRiskCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 98:
                {
                    this.PluginSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 99:
                {
                    this.PluginStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 100:
                {
                    this.PluginOutputText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 101:
                {
                    this.PluginList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.PluginList).SelectionChanged += this.PluginList_SelectionChanged;
                }
                break;
            case 103:
                {
                    this.PluginWarningText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 104:
                {
                    this.PluginEnabledText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 105:
                {
                    this.PluginCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 106:
                {
                    this.PluginSearchPathText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 107:
                {
                    this.PluginProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 108:
                {
                    this.RefreshPluginsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshPluginsButton).Click += this.RefreshPluginsButton_Click;
                }
                break;
            case 109:
                {
                    this.RunPluginButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RunPluginButton).Click += this.RunPluginButton_Click;
                }
                break;
            case 110:
                {
                    this.RemoteSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 111:
                {
                    this.RemoteSectionsEmptyText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 112:
                {
                    this.RemoteBundleSectionList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 114:
                {
                    this.RemoteHealthPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 115:
                {
                    this.RemoteHealthTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 116:
                {
                    this.RemoteHealthDetailsText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 117:
                {
                    this.RemoteHealthActionText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 118:
                {
                    this.RemoteSummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 119:
                {
                    this.RemoteMissingText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 120:
                {
                    this.RemoteMissingMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 121:
                {
                    this.RemoteBundleStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 122:
                {
                    this.RemoteBundleMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 123:
                {
                    this.RemotePackageStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 124:
                {
                    this.RemotePackageMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 125:
                {
                    this.RemoteProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 126:
                {
                    this.CreateRemotePackageButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CreateRemotePackageButton).Click += this.CreateRemotePackageButton_Click;
                }
                break;
            case 127:
                {
                    this.InspectRemoteBundleButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.InspectRemoteBundleButton).Click += this.InspectRemoteBundleButton_Click;
                }
                break;
            case 128:
                {
                    this.SupportBundleOptionsGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 129:
                {
                    this.SupportBundleEmptyPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 130:
                {
                    this.SupportBundleEntryList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 132:
                {
                    this.SupportBundleStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 133:
                {
                    this.SupportRedactFilePathsCheckBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 134:
                {
                    this.SupportIncludeCrashDumpSummariesCheckBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 135:
                {
                    this.SupportIncludeRawLogsCheckBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 136:
                {
                    this.SupportRedactUserNameCheckBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 137:
                {
                    this.SupportRedactMachineNameCheckBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 138:
                {
                    this.SupportRedactSerialNumbersCheckBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 139:
                {
                    this.SupportRedactIpAddressesCheckBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 140:
                {
                    this.SupportBundleProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 141:
                {
                    this.ExportSupportBundleButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ExportSupportBundleButton).Click += this.ExportSupportBundleButton_Click;
                }
                break;
            case 142:
                {
                    this.DumpEmptyText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 143:
                {
                    this.DumpList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.DumpList).SelectionChanged += this.DumpList_SelectionChanged;
                }
                break;
            case 145:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element145 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element145).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 146:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element146 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element146).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 147:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element147 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element147).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 148:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element148 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element148).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 149:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element149 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element149).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 150:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element150 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element150).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 151:
                {
                    this.AnalyzeDumpsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AnalyzeDumpsButton).Click += this.AnalyzeDumpsButton_Click;
                }
                break;
            case 152:
                {
                    this.DumpAnalyzerStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 153:
                {
                    this.DumpProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 154:
                {
                    this.RefreshDumpsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshDumpsButton).Click += this.RefreshDumpsButton_Click;
                }
                break;
            case 155:
                {
                    this.ExportDumpsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ExportDumpsButton).Click += this.ExportDumpsButton_Click;
                }
                break;
            case 156:
                {
                    this.CopyDumpReportButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CopyDumpReportButton).Click += this.CopyDumpReportButton_Click;
                }
                break;
            case 157:
                {
                    this.OpenDumpFolderButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.OpenDumpFolderButton).Click += this.OpenDumpFolderButton_Click;
                }
                break;
            case 158:
                {
                    this.DumpCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 159:
                {
                    this.ReliabilitySummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 160:
                {
                    this.ReliabilityDetailsGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 161:
                {
                    this.ReliabilityFindingsCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 162:
                {
                    this.ReliabilityRecordsColumn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 163:
                {
                    this.ReliabilityRecordList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 165:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element165 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element165).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 167:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element167 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element167).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 169:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element169 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element169).Click += this.CopyReliabilityDetailsButton_Click;
                }
                break;
            case 170:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element170 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element170).Click += this.ReliabilityActionButton_Click;
                }
                break;
            case 171:
                {
                    this.ReliabilitySearchBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    this.ReliabilitySearchBox.TextChanged += this.ReliabilityFilter_Changed;
                }
                break;
            case 172:
                {
                    this.ReliabilitySeverityFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.ReliabilitySeverityFilter).SelectionChanged += this.ReliabilityFilter_Changed;
                }
                break;
            case 173:
                {
                    this.ReliabilityCategoryFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.ReliabilityCategoryFilter).SelectionChanged += this.ReliabilityFilter_Changed;
                }
                break;
            case 174:
                {
                    this.ReliabilityDateRangeFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.ReliabilityDateRangeFilter).SelectionChanged += this.ReliabilityFilter_Changed;
                }
                break;
            case 175:
                {
                    this.ReliabilityRecordCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 176:
                {
                    this.ReliabilityFindingList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 178:
                {
                    this.ReliabilityTriageActionPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 179:
                {
                    this.ReliabilityOverallText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 180:
                {
                    this.ReliabilityWarningText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 181:
                {
                    this.ReliabilityUpdateText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 182:
                {
                    this.ReliabilityAppFailureText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 183:
                {
                    this.ReliabilityCriticalText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 184:
                {
                    this.ReliabilityScoreText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 185:
                {
                    this.ReliabilityScoreMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 186:
                {
                    this.ReliabilityProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 187:
                {
                    this.RefreshReliabilityButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshReliabilityButton).Click += this.RefreshReliabilityButton_Click;
                }
                break;
            case 188:
                {
                    this.StartupSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 189:
                {
                    this.StartupTabs = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                }
                break;
            case 190:
                {
                    this.StartupFindingsTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 191:
                {
                    this.StartupEntriesTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 192:
                {
                    this.StartupEntryList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.StartupEntryList).SelectionChanged += this.StartupEntryList_SelectionChanged;
                }
                break;
            case 194:
                {
                    this.StartupFindingList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 196:
                {
                    this.StartupOverallText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 197:
                {
                    this.StartupWarningText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 198:
                {
                    this.StartupBrokenText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 199:
                {
                    this.StartupHighImpactText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 200:
                {
                    this.StartupDisabledText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 201:
                {
                    this.StartupEnabledText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 202:
                {
                    this.StartupProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 203:
                {
                    this.RefreshStartupButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshStartupButton).Click += this.RefreshStartupButton_Click;
                }
                break;
            case 204:
                {
                    this.EnableStartupEntryButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.EnableStartupEntryButton).Click += this.EnableStartupEntryButton_Click;
                }
                break;
            case 205:
                {
                    this.DisableStartupEntryButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.DisableStartupEntryButton).Click += this.DisableStartupEntryButton_Click;
                }
                break;
            case 206:
                {
                    this.CopyStartupCommandButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CopyStartupCommandButton).Click += this.CopyStartupCommandButton_Click;
                }
                break;
            case 207:
                {
                    this.OpenStartupFileButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.OpenStartupFileButton).Click += this.OpenStartupFileButton_Click;
                }
                break;
            case 208:
                {
                    this.SecuritySummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 209:
                {
                    this.SecurityTabs = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                }
                break;
            case 210:
                {
                    this.SecurityFindingsTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 211:
                {
                    this.SecurityBitLockerTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 212:
                {
                    this.SecurityActionsTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 213:
                {
                    this.SecurityActionResultText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 214:
                {
                    this.SecurityActionResultTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 215:
                {
                    this.SecurityActionResultMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 216:
                {
                    this.SecurityActionList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 218:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element218 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element218).Click += this.SecurityActionButton_Click;
                }
                break;
            case 219:
                {
                    this.SecurityActionSearchBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    this.SecurityActionSearchBox.TextChanged += this.SecurityActionFilter_Changed;
                }
                break;
            case 220:
                {
                    this.SecurityActionCategoryFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.SecurityActionCategoryFilter).SelectionChanged += this.SecurityActionFilter_Changed;
                }
                break;
            case 221:
                {
                    this.SecurityActionRiskFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.SecurityActionRiskFilter).SelectionChanged += this.SecurityActionFilter_Changed;
                }
                break;
            case 222:
                {
                    this.SecurityBitLockerList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 224:
                {
                    this.SecurityWarningText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 225:
                {
                    this.SecurityFindingList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 227:
                {
                    this.SecurityDeviceGuardText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 228:
                {
                    this.SecurityUpdateText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 229:
                {
                    this.SecurityBitLockerText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 230:
                {
                    this.SecurityUacText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 231:
                {
                    this.SecurityUacMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 232:
                {
                    this.SecurityFirewallText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 233:
                {
                    this.SecurityDefenderText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 234:
                {
                    this.SecurityDefenderMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 235:
                {
                    this.SecurityTpmText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 236:
                {
                    this.SecuritySecureBootText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 237:
                {
                    this.SecurityOverallStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 238:
                {
                    this.SecurityIssueCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 239:
                {
                    this.SecurityProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 240:
                {
                    this.RefreshSecurityButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshSecurityButton).Click += this.RefreshSecurityButton_Click;
                }
                break;
            case 241:
                {
                    this.NetworkSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 242:
                {
                    this.NetworkTabs = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                }
                break;
            case 243:
                {
                    this.NetworkRepairToolsTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 244:
                {
                    this.NetworkAdaptersTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 245:
                {
                    this.NetworkLocalDeviceList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 247:
                {
                    this.NetworkPortList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 249:
                {
                    this.NetworkTraceList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 251:
                {
                    this.NetworkRouteList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 253:
                {
                    this.NetworkAdapterList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.NetworkAdapterList).SelectionChanged += this.NetworkAdapterList_SelectionChanged;
                }
                break;
            case 255:
                {
                    this.NetworkPrimaryDnsBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 256:
                {
                    this.NetworkSecondaryDnsBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 257:
                {
                    this.SetManualDnsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SetManualDnsButton).Click += this.SetManualDnsButton_Click;
                }
                break;
            case 258:
                {
                    this.SetDnsDhcpButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SetDnsDhcpButton).Click += this.SetDnsDhcpButton_Click;
                }
                break;
            case 259:
                {
                    this.NetworkIpv4AddressBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 260:
                {
                    this.NetworkIpv4SubnetMaskBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 261:
                {
                    this.NetworkIpv4GatewayBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 262:
                {
                    this.SetStaticIpv4Button = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SetStaticIpv4Button).Click += this.SetStaticIpv4Button_Click;
                }
                break;
            case 263:
                {
                    this.SetIpv4DhcpButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SetIpv4DhcpButton).Click += this.SetIpv4DhcpButton_Click;
                }
                break;
            case 264:
                {
                    this.RenewAdapterDhcpButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RenewAdapterDhcpButton).Click += this.RenewAdapterDhcpButton_Click;
                }
                break;
            case 265:
                {
                    this.ToggleNetworkAdapterButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ToggleNetworkAdapterButton).Click += this.ToggleNetworkAdapterButton_Click;
                }
                break;
            case 266:
                {
                    this.ToggleNetworkAdapterButtonText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 267:
                {
                    this.NetworkSelectedAdapterText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 268:
                {
                    this.NetworkRepairToolsGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 269:
                {
                    this.NetworkRepairActionsPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 270:
                {
                    this.NetworkFirewallToolsPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 271:
                {
                    this.NetworkRepairResultText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 272:
                {
                    this.NetworkFirewallDetailsText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 273:
                {
                    this.ToggleDomainFirewallButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ToggleDomainFirewallButton).Click += this.ToggleFirewallProfileButton_Click;
                }
                break;
            case 274:
                {
                    this.TogglePrivateFirewallButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.TogglePrivateFirewallButton).Click += this.ToggleFirewallProfileButton_Click;
                }
                break;
            case 275:
                {
                    this.TogglePublicFirewallButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.TogglePublicFirewallButton).Click += this.ToggleFirewallProfileButton_Click;
                }
                break;
            case 276:
                {
                    this.EnableAllFirewallProfilesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.EnableAllFirewallProfilesButton).Click += this.EnableAllFirewallProfilesButton_Click;
                }
                break;
            case 277:
                {
                    this.TogglePublicFirewallButtonText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 278:
                {
                    this.TogglePrivateFirewallButtonText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 279:
                {
                    this.ToggleDomainFirewallButtonText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 280:
                {
                    this.NetworkProxyServerBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 281:
                {
                    this.SaveManualProxyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveManualProxyButton).Click += this.SaveManualProxyButton_Click;
                }
                break;
            case 282:
                {
                    this.DisableManualProxyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.DisableManualProxyButton).Click += this.DisableManualProxyButton_Click;
                }
                break;
            case 283:
                {
                    this.ToggleProxyAutoDetectButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ToggleProxyAutoDetectButton).Click += this.ToggleProxyAutoDetectButton_Click;
                }
                break;
            case 284:
                {
                    this.ClearUserProxyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ClearUserProxyButton).Click += this.ClearUserProxyButton_Click;
                }
                break;
            case 285:
                {
                    this.ToggleProxyAutoDetectButtonText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 286:
                {
                    this.NetworkProxyDetailsText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 287:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element287 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element287).Click += this.NetworkRepairButton_Click;
                }
                break;
            case 288:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element288 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element288).Click += this.NetworkRepairButton_Click;
                }
                break;
            case 289:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element289 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element289).Click += this.NetworkRepairButton_Click;
                }
                break;
            case 290:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element290 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element290).Click += this.NetworkRepairButton_Click;
                }
                break;
            case 291:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element291 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element291).Click += this.NetworkRepairButton_Click;
                }
                break;
            case 292:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element292 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element292).Click += this.NetworkRepairButton_Click;
                }
                break;
            case 293:
                {
                    this.NetworkWarningText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 294:
                {
                    this.NetworkFirewallText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 295:
                {
                    this.NetworkVpnText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 296:
                {
                    this.NetworkProxyText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 297:
                {
                    this.NetworkPublicIpText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 298:
                {
                    this.NetworkDnsStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 299:
                {
                    this.NetworkPacketLossText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 300:
                {
                    this.NetworkPingText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 301:
                {
                    this.NetworkUpCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 302:
                {
                    this.NetworkAdapterCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 303:
                {
                    this.NetworkProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 304:
                {
                    this.RefreshNetworkButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshNetworkButton).Click += this.RefreshNetworkButton_Click;
                }
                break;
            case 305:
                {
                    this.TimelineSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 306:
                {
                    this.TimelineLeadCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 307:
                {
                    this.TimelineDetailGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 308:
                {
                    this.TimelineInsightCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 309:
                {
                    this.TimelineEventCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 310:
                {
                    this.TimelineEventList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 312:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element312 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element312).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 315:
                {
                    this.TimelineInsightList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 318:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element318 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element318).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 319:
                {
                    this.TimelineLeadTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 320:
                {
                    this.TimelineLeadMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 321:
                {
                    this.TimelineLeadDetailText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 322:
                {
                    this.TimelineLeadReasonText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 323:
                {
                    this.TimelineLeadChainList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                }
                break;
            case 324:
                {
                    this.TimelineLeadEvidenceText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 325:
                {
                    this.TimelineLeadRecommendationText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 327:
                {
                    this.TimelineInvestigationPathList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                }
                break;
            case 329:
                {
                    this.TimelineSignalTrailList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                }
                break;
            case 331:
                {
                    this.TimelineWarningText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 332:
                {
                    this.TimelineWindowText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 333:
                {
                    this.TimelineEventCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 334:
                {
                    this.TimelineInsightCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 335:
                {
                    this.TimelineProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 336:
                {
                    this.RefreshTimelineButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshTimelineButton).Click += this.RefreshTimelineButton_Click;
                }
                break;
            case 337:
                {
                    this.RepairSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 338:
                {
                    this.RepairResultText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 339:
                {
                    this.RepairResultTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 340:
                {
                    this.RepairResultMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 341:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element341 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element341).Click += this.RepairActionButton_Click;
                }
                break;
            case 342:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element342 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element342).Click += this.RepairActionButton_Click;
                }
                break;
            case 343:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element343 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element343).Click += this.RepairActionButton_Click;
                }
                break;
            case 344:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element344 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element344).Click += this.RepairActionButton_Click;
                }
                break;
            case 345:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element345 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element345).Click += this.RepairActionButton_Click;
                }
                break;
            case 346:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element346 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element346).Click += this.RepairActionButton_Click;
                }
                break;
            case 347:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element347 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element347).Click += this.RepairActionButton_Click;
                }
                break;
            case 348:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element348 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element348).Click += this.RepairActionButton_Click;
                }
                break;
            case 349:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element349 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element349).Click += this.RepairActionButton_Click;
                }
                break;
            case 350:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element350 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element350).Click += this.RepairActionButton_Click;
                }
                break;
            case 351:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element351 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element351).Click += this.RepairActionButton_Click;
                }
                break;
            case 352:
                {
                    this.RepairActionList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 354:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element354 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element354).Click += this.RepairActionButton_Click;
                }
                break;
            case 355:
                {
                    this.RepairSearchBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    this.RepairSearchBox.TextChanged += this.RepairActionFilter_Changed;
                }
                break;
            case 356:
                {
                    this.RepairCategoryFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.RepairCategoryFilter).SelectionChanged += this.RepairActionFilter_Changed;
                }
                break;
            case 357:
                {
                    this.RepairRiskFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.RepairRiskFilter).SelectionChanged += this.RepairActionFilter_Changed;
                }
                break;
            case 358:
                {
                    this.RepairLastResultText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 359:
                {
                    this.RepairLastResultMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 360:
                {
                    this.RepairDismStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 361:
                {
                    this.RepairDismMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 362:
                {
                    this.RepairCbsStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 363:
                {
                    this.RepairCbsMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 364:
                {
                    this.RepairAdminStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 365:
                {
                    this.RepairAdminMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 366:
                {
                    this.RepairProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 367:
                {
                    this.RefreshRepairStatusButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshRepairStatusButton).Click += this.RefreshRepairStatusButton_Click;
                }
                break;
            case 369:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element369 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element369).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 370:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element370 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element370).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 372:
                {
                    global::Microsoft.UI.Xaml.Controls.CheckBox element372 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element372).Checked += this.UpdateSelection_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element372).Unchecked += this.UpdateSelection_Changed;
                }
                break;
            case 373:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element373 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element373).Click += this.UpdateDetailsButton_Click;
                }
                break;
            case 374:
                {
                    this.UpdateSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 375:
                {
                    this.UpdateErrorPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 376:
                {
                    this.UpdateTabs = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                    this.UpdateTabs.SelectionChanged += this.UpdateTabs_SelectionChanged;
                }
                break;
            case 377:
                {
                    this.UpdateSettingsTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 378:
                {
                    this.UpdateSettingsStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                }
                break;
            case 379:
                {
                    this.UpdateAutomaticBehaviorCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 380:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element380 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element380).Click += this.ScheduleUpdateRestartButton_Click;
                }
                break;
            case 381:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element381 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element381).Click += this.CancelUpdateRestartButton_Click;
                }
                break;
            case 382:
                {
                    this.UpdateRestartDate = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.DatePicker>(target);
                }
                break;
            case 383:
                {
                    this.UpdateRestartTime = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TimePicker>(target);
                }
                break;
            case 384:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element384 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element384).Click += this.PauseUpdatesButton_Click;
                }
                break;
            case 385:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element385 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element385).Click += this.ResumeUpdatesButton_Click;
                }
                break;
            case 386:
                {
                    this.AutoRestartDeadlinePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.AutoRestartDeadlinePolicy).SelectionChanged += this.UpdateAutoRestartDeadlinePolicyControl_Changed;
                }
                break;
            case 387:
                {
                    this.SaveAutoRestartDeadlinePolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveAutoRestartDeadlinePolicyButton).Click += this.SaveAutoRestartDeadlinePolicyButton_Click;
                }
                break;
            case 388:
                {
                    this.ResetAutoRestartDeadlinePolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetAutoRestartDeadlinePolicyButton).Click += this.ResetAutoRestartDeadlinePolicyButton_Click;
                }
                break;
            case 389:
                {
                    this.AutoRestartDeadlinePolicySummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 390:
                {
                    this.AutoRestartQualityDeadlineDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 391:
                {
                    this.AutoRestartFeatureDeadlineDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 392:
                {
                    this.EngagedRestartPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.EngagedRestartPolicy).SelectionChanged += this.UpdateEngagedRestartPolicyControl_Changed;
                }
                break;
            case 393:
                {
                    this.SaveEngagedRestartPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveEngagedRestartPolicyButton).Click += this.SaveEngagedRestartPolicyButton_Click;
                }
                break;
            case 394:
                {
                    this.ResetEngagedRestartPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetEngagedRestartPolicyButton).Click += this.ResetEngagedRestartPolicyButton_Click;
                }
                break;
            case 395:
                {
                    this.EngagedRestartPolicySummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 396:
                {
                    this.FeatureEngagedTransitionDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 397:
                {
                    this.FeatureEngagedSnoozeDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 398:
                {
                    this.FeatureEngagedDeadlineDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 399:
                {
                    this.QualityEngagedTransitionDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 400:
                {
                    this.QualityEngagedSnoozeDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 401:
                {
                    this.QualityEngagedDeadlineDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 402:
                {
                    this.DisableAutoRestartNotificationsPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 403:
                {
                    this.SaveRestartNotificationPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveRestartNotificationPolicyButton).Click += this.SaveRestartNotificationPolicyButton_Click;
                }
                break;
            case 404:
                {
                    this.ResetRestartNotificationPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetRestartNotificationPolicyButton).Click += this.ResetRestartNotificationPolicyButton_Click;
                }
                break;
            case 405:
                {
                    this.RestartNotificationPolicySummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 406:
                {
                    this.ConfigureRestartWarningSchedule = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureRestartWarningSchedule).Checked += this.UpdateRestartNotificationPolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureRestartWarningSchedule).Unchecked += this.UpdateRestartNotificationPolicyControl_Changed;
                }
                break;
            case 407:
                {
                    this.ScheduleRestartWarningHours = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 408:
                {
                    this.ScheduleImminentRestartWarningMinutes = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 409:
                {
                    this.RequiredRestartDismissalPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 410:
                {
                    this.AutoRestartNotificationSchedulePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 411:
                {
                    this.RescheduleWaitPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.RescheduleWaitPolicy).SelectionChanged += this.UpdateRestartNotificationPolicyControl_Changed;
                }
                break;
            case 412:
                {
                    this.RescheduleWaitMinutes = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 413:
                {
                    this.RebootWarningPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.RebootWarningPolicy).SelectionChanged += this.UpdateRestartNotificationPolicyControl_Changed;
                }
                break;
            case 414:
                {
                    this.RebootWarningMinutes = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 415:
                {
                    this.RebootRelaunchPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.RebootRelaunchPolicy).SelectionChanged += this.UpdateRestartNotificationPolicyControl_Changed;
                }
                break;
            case 416:
                {
                    this.RebootRelaunchMinutes = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 417:
                {
                    this.AlwaysAutoRebootPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.AlwaysAutoRebootPolicy).SelectionChanged += this.UpdateRestartNotificationPolicyControl_Changed;
                }
                break;
            case 418:
                {
                    this.AlwaysAutoRebootMinutes = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 419:
                {
                    this.ConfigureUpdateActiveHours = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureUpdateActiveHours).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureUpdateActiveHours).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 420:
                {
                    this.OptionalContentPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 421:
                {
                    this.MeteredDownloadPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 422:
                {
                    this.UpdateNotificationLevelPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 423:
                {
                    this.TemporaryEnterpriseFeatureControlPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 424:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element424 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element424).Click += this.SaveUpdatePolicyButton_Click;
                }
                break;
            case 425:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element425 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element425).Click += this.ResetUpdatePolicyButton_Click;
                }
                break;
            case 426:
                {
                    this.ConfigureFeaturePauseStart = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureFeaturePauseStart).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureFeaturePauseStart).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 427:
                {
                    this.FeaturePauseStartDate = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.DatePicker>(target);
                }
                break;
            case 428:
                {
                    this.ConfigureQualityPauseStart = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureQualityPauseStart).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureQualityPauseStart).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 429:
                {
                    this.QualityPauseStartDate = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.DatePicker>(target);
                }
                break;
            case 430:
                {
                    this.ConfigureFeatureDeferral = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureFeatureDeferral).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureFeatureDeferral).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 431:
                {
                    this.FeatureDeferralDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 432:
                {
                    this.ConfigureQualityDeferral = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureQualityDeferral).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureQualityDeferral).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 433:
                {
                    this.QualityDeferralDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 434:
                {
                    this.ConfigureFeatureDeadline = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureFeatureDeadline).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureFeatureDeadline).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 435:
                {
                    this.FeatureDeadlineNoAutoReboot = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 436:
                {
                    this.FeatureDeadlineDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 437:
                {
                    this.FeatureDeadlineGraceDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 438:
                {
                    this.ConfigureQualityDeadline = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureQualityDeadline).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureQualityDeadline).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 439:
                {
                    this.QualityDeadlineNoAutoReboot = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 440:
                {
                    this.QualityDeadlineDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 441:
                {
                    this.QualityDeadlineGraceDays = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 442:
                {
                    this.PreviewBuildsPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.PreviewBuildsPolicy).SelectionChanged += this.UpdatePolicySelection_Changed;
                }
                break;
            case 443:
                {
                    this.BranchReadinessLevelPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 444:
                {
                    this.DisableSafeguardsPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 445:
                {
                    this.ConfigureTargetRelease = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureTargetRelease).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureTargetRelease).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 446:
                {
                    this.TargetUpdateProductVersion = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 447:
                {
                    this.TargetUpdateReleaseVersion = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 448:
                {
                    this.MicrosoftUpdateServicePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 449:
                {
                    this.ScheduledInstallEveryWeekPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ScheduledInstallEveryWeekPolicy).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ScheduledInstallEveryWeekPolicy).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 450:
                {
                    this.ScheduledInstallFirstWeekPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 451:
                {
                    this.ScheduledInstallSecondWeekPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 452:
                {
                    this.ScheduledInstallThirdWeekPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 453:
                {
                    this.ScheduledInstallFourthWeekPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 454:
                {
                    this.AutomaticUpdatePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.AutomaticUpdatePolicy).SelectionChanged += this.UpdatePolicySelection_Changed;
                }
                break;
            case 455:
                {
                    this.ScheduledInstallDayPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 456:
                {
                    this.ScheduledInstallTimePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 457:
                {
                    this.NotificationActiveHoursOnlyPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 458:
                {
                    this.EduRestartPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 459:
                {
                    this.PauseUpdatesAccessPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 460:
                {
                    this.WindowsUpdateUxAccessPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 461:
                {
                    this.DriverUpdatePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 462:
                {
                    this.SignedInRestartPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 463:
                {
                    this.ConfigureActiveHoursMaxRange = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureActiveHoursMaxRange).Checked += this.UpdatePolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureActiveHoursMaxRange).Unchecked += this.UpdatePolicyControl_Changed;
                }
                break;
            case 464:
                {
                    this.ActiveHoursMaxRangePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 465:
                {
                    this.UpdateActiveHoursStart = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 466:
                {
                    this.UpdateActiveHoursEnd = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 467:
                {
                    this.ResetUpdateComponentsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetUpdateComponentsButton).Click += this.ResetUpdateComponentsButton_Click;
                }
                break;
            case 468:
                {
                    this.UpdateServiceHealthList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                }
                break;
            case 470:
                {
                    this.RecheckUpdateServicesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RecheckUpdateServicesButton).Click += this.RecheckUpdateServicesButton_Click;
                }
                break;
            case 471:
                {
                    this.RepairUpdateServicesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RepairUpdateServicesButton).Click += this.RepairUpdateServicesButton_Click;
                }
                break;
            case 472:
                {
                    this.MaintenanceWindowSupportText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 473:
                {
                    this.ConfigureMaintenanceWindowPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureMaintenanceWindowPolicy).Checked += this.UpdateMaintenanceWindowPolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureMaintenanceWindowPolicy).Unchecked += this.UpdateMaintenanceWindowPolicyControl_Changed;
                }
                break;
            case 474:
                {
                    this.MaintenanceWindowEnabledSwitch = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                    this.MaintenanceWindowEnabledSwitch.Toggled += this.UpdateMaintenanceWindowPolicyControl_Changed;
                }
                break;
            case 475:
                {
                    this.SaveMaintenanceWindowPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveMaintenanceWindowPolicyButton).Click += this.SaveMaintenanceWindowPolicyButton_Click;
                }
                break;
            case 476:
                {
                    this.ResetMaintenanceWindowPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetMaintenanceWindowPolicyButton).Click += this.ResetMaintenanceWindowPolicyButton_Click;
                }
                break;
            case 477:
                {
                    this.MaintenanceWindowSummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 478:
                {
                    this.MaintenanceWindowMonthlySchedule = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.MaintenanceWindowMonthlySchedule).SelectionChanged += this.UpdateMaintenanceWindowPolicySelection_Changed;
                }
                break;
            case 479:
                {
                    this.MaintenanceWindowMonthlyDay = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 480:
                {
                    this.MaintenanceWindowMonthlyOccurrence = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 481:
                {
                    this.MaintenanceWindowMonthlyDayOfWeek = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 482:
                {
                    this.MaintenanceWindowWeeklySunday = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 483:
                {
                    this.MaintenanceWindowWeeklyMonday = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 484:
                {
                    this.MaintenanceWindowWeeklyTuesday = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 485:
                {
                    this.MaintenanceWindowWeeklyWednesday = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 486:
                {
                    this.MaintenanceWindowWeeklyThursday = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 487:
                {
                    this.MaintenanceWindowWeeklyFriday = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 488:
                {
                    this.MaintenanceWindowWeeklySaturday = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 489:
                {
                    this.MaintenanceWindowUpdateActions = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 490:
                {
                    this.MaintenanceWindowRepeatSchedule = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.MaintenanceWindowRepeatSchedule).SelectionChanged += this.UpdateMaintenanceWindowPolicySelection_Changed;
                }
                break;
            case 491:
                {
                    this.MaintenanceWindowStartDate = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.DatePicker>(target);
                }
                break;
            case 492:
                {
                    this.MaintenanceWindowStartTime = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TimePicker>(target);
                }
                break;
            case 493:
                {
                    this.MaintenanceWindowDurationHours = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 494:
                {
                    this.MaintenanceWakePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 495:
                {
                    this.SaveMaintenanceWakePolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveMaintenanceWakePolicyButton).Click += this.SaveMaintenanceWakePolicyButton_Click;
                }
                break;
            case 496:
                {
                    this.ResetMaintenanceWakePolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetMaintenanceWakePolicyButton).Click += this.ResetMaintenanceWakePolicyButton_Click;
                }
                break;
            case 497:
                {
                    this.MaintenanceWakePolicySummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 498:
                {
                    this.DeliveryOptimizationMode = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 499:
                {
                    this.SaveDeliveryOptimizationButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveDeliveryOptimizationButton).Click += this.SaveDeliveryOptimizationButton_Click;
                }
                break;
            case 500:
                {
                    this.ResetDeliveryOptimizationButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetDeliveryOptimizationButton).Click += this.ResetDeliveryOptimizationButton_Click;
                }
                break;
            case 501:
                {
                    this.DeliveryOptimizationSummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 502:
                {
                    this.ConfigureWsusServerPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureWsusServerPolicy).Checked += this.UpdateServerPolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureWsusServerPolicy).Unchecked += this.UpdateServerPolicyControl_Changed;
                }
                break;
            case 503:
                {
                    this.WsusAlternateServerTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 504:
                {
                    this.ConfigureUpdateClassSourcePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureUpdateClassSourcePolicy).Checked += this.UpdateServerPolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureUpdateClassSourcePolicy).Unchecked += this.UpdateServerPolicyControl_Changed;
                }
                break;
            case 505:
                {
                    this.SaveUpdateServerPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveUpdateServerPolicyButton).Click += this.SaveUpdateServerPolicyButton_Click;
                }
                break;
            case 506:
                {
                    this.ResetUpdateServerPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetUpdateServerPolicyButton).Click += this.ResetUpdateServerPolicyButton_Click;
                }
                break;
            case 507:
                {
                    this.UpdateServerPolicySummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 508:
                {
                    this.ConfigureDetectionFrequencyPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureDetectionFrequencyPolicy).Checked += this.UpdateServerPolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureDetectionFrequencyPolicy).Unchecked += this.UpdateServerPolicyControl_Changed;
                }
                break;
            case 509:
                {
                    this.DetectionFrequencyHours = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 510:
                {
                    this.FeatureUpdateSourcePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 511:
                {
                    this.QualityUpdateSourcePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 512:
                {
                    this.DriverUpdateSourcePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 513:
                {
                    this.OtherUpdateSourcePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 514:
                {
                    this.WsusTrustedPublisherPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 515:
                {
                    this.WsusInternetFallbackPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 516:
                {
                    this.WsusProxyBehaviorPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 517:
                {
                    this.WsusFillEmptyContentUrls = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 518:
                {
                    this.WsusDoNotEnforceTlsPinning = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 519:
                {
                    this.ConfigureWsusTargetGroupPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureWsusTargetGroupPolicy).Checked += this.UpdateServerPolicyControl_Changed;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ConfigureWsusTargetGroupPolicy).Unchecked += this.UpdateServerPolicyControl_Changed;
                }
                break;
            case 520:
                {
                    this.WsusTargetGroupTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 521:
                {
                    this.WsusServerTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 522:
                {
                    this.WsusStatusServerTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 523:
                {
                    this.MicrosoftUpdateToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                }
                break;
            case 524:
                {
                    this.UpdateSourceList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                }
                break;
            case 526:
                {
                    this.SaveUpdateSourceButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveUpdateSourceButton).Click += this.SaveUpdateSourceButton_Click;
                }
                break;
            case 527:
                {
                    this.UpdateSourceSummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 528:
                {
                    this.SaveUpdateUserPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveUpdateUserPolicyButton).Click += this.SaveUpdateUserPolicyButton_Click;
                }
                break;
            case 529:
                {
                    this.ResetUpdateUserPolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetUpdateUserPolicyButton).Click += this.ResetUpdateUserPolicyButton_Click;
                }
                break;
            case 530:
                {
                    this.UpdateUserPolicySummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 531:
                {
                    this.UserDefaultShutdownUpdateOptionPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 532:
                {
                    this.UserDisableWindowsUpdateAccessMode = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 533:
                {
                    this.UserHideInstallUpdatesAndShutdownPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 534:
                {
                    this.UserRemoveWindowsUpdateFeaturesPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 535:
                {
                    this.UserDisableWindowsUpdateAccessPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.UserDisableWindowsUpdateAccessPolicy).SelectionChanged += this.UpdateUserPolicyControl_Changed;
                }
                break;
            case 536:
                {
                    this.SaveUpdateExperiencePolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveUpdateExperiencePolicyButton).Click += this.SaveUpdateExperiencePolicyButton_Click;
                }
                break;
            case 537:
                {
                    this.ResetUpdateExperiencePolicyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResetUpdateExperiencePolicyButton).Click += this.ResetUpdateExperiencePolicyButton_Click;
                }
                break;
            case 538:
                {
                    this.UpdateExperiencePolicySummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 539:
                {
                    this.UpdatePowerManagementPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 540:
                {
                    this.DisableDualScanPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 541:
                {
                    this.RecommendedUpdatesPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 542:
                {
                    this.FeaturedSoftwarePolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 543:
                {
                    this.ElevateNonAdminsPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 544:
                {
                    this.AutoInstallMinorUpdatesPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 545:
                {
                    this.HideInstallUpdatesAndShutdownPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 546:
                {
                    this.DefaultShutdownUpdateOptionPolicy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 547:
                {
                    this.AutomaticUpdateLevel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 548:
                {
                    this.IncludeRecommendedUpdates = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 549:
                {
                    this.FeaturedUpdatesEnabled = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 550:
                {
                    this.NonAdministratorsElevated = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 551:
                {
                    this.SaveUpdateSettingsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveUpdateSettingsButton).Click += this.SaveUpdateSettingsButton_Click;
                }
                break;
            case 552:
                {
                    this.UpdatePolicyStateText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 553:
                {
                    this.LastUpdateInstallText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 554:
                {
                    this.LastUpdateSearchText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 555:
                {
                    this.UpdateHistoryList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 556:
                {
                    this.UpdateHistoryProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 557:
                {
                    this.InstalledUpdateList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 558:
                {
                    this.NoInstalledUpdatesText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 559:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element559 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element559).Click += this.SelectAllUpdatesButton_Click;
                }
                break;
            case 560:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element560 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element560).Click += this.ClearUpdateSelectionButton_Click;
                }
                break;
            case 561:
                {
                    this.UninstallUpdatesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.UninstallUpdatesButton).Click += this.UninstallUpdatesButton_Click;
                }
                break;
            case 562:
                {
                    this.HiddenUpdateList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 563:
                {
                    this.NoHiddenUpdatesText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 564:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element564 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element564).Click += this.SelectAllUpdatesButton_Click;
                }
                break;
            case 565:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element565 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element565).Click += this.ClearUpdateSelectionButton_Click;
                }
                break;
            case 566:
                {
                    this.UnhideUpdatesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.UnhideUpdatesButton).Click += this.UnhideUpdatesButton_Click;
                }
                break;
            case 567:
                {
                    this.OptionalUpdateList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 568:
                {
                    this.NoOptionalUpdatesText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 569:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element569 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element569).Click += this.SelectAllUpdatesButton_Click;
                }
                break;
            case 570:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element570 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element570).Click += this.ClearUpdateSelectionButton_Click;
                }
                break;
            case 571:
                {
                    this.HideOptionalUpdatesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.HideOptionalUpdatesButton).Click += this.HideUpdatesButton_Click;
                }
                break;
            case 572:
                {
                    this.UpdateList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 573:
                {
                    this.NoUpdatesPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 574:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element574 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element574).Click += this.SelectAllUpdatesButton_Click;
                }
                break;
            case 575:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element575 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element575).Click += this.ClearUpdateSelectionButton_Click;
                }
                break;
            case 576:
                {
                    this.HideUpdatesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.HideUpdatesButton).Click += this.HideUpdatesButton_Click;
                }
                break;
            case 577:
                {
                    this.UpdateErrorText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 578:
                {
                    this.UpdateRestartText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 579:
                {
                    this.OptionalUpdateCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 580:
                {
                    this.UpdateCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 581:
                {
                    this.UpdateStateText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 582:
                {
                    this.UpdateScanProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 583:
                {
                    this.ScanUpdatesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ScanUpdatesButton).Click += this.ScanUpdatesButton_Click;
                }
                break;
            case 584:
                {
                    this.PauseUpdatesToolbarButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PauseUpdatesToolbarButton).Click += this.PauseUpdatesButton_Click;
                }
                break;
            case 585:
                {
                    this.ResumeUpdatesToolbarButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ResumeUpdatesToolbarButton).Click += this.ResumeUpdatesButton_Click;
                }
                break;
            case 586:
                {
                    this.DownloadUpdatesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.DownloadUpdatesButton).Click += this.DownloadUpdatesButton_Click;
                }
                break;
            case 587:
                {
                    this.InstallUpdatesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.InstallUpdatesButton).Click += this.InstallUpdatesButton_Click;
                }
                break;
            case 588:
                {
                    this.RestartForUpdatesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RestartForUpdatesButton).Click += this.RestartForUpdatesButton_Click;
                }
                break;
            case 589:
                {
                    this.ServiceSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 590:
                {
                    this.ServiceList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)this.ServiceList).DoubleTapped += this.ServiceList_DoubleTapped;
                }
                break;
            case 591:
                {
                    this.NoServicesPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 592:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element592 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)element592).RightTapped += this.ServiceItem_RightTapped;
                }
                break;
            case 593:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element593 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element593).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 594:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element594 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element594).Click += this.ServiceSort_Click;
                }
                break;
            case 595:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element595 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element595).Click += this.ServiceSort_Click;
                }
                break;
            case 596:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element596 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element596).Click += this.ServiceSort_Click;
                }
                break;
            case 597:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element597 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element597).Click += this.ServiceSort_Click;
                }
                break;
            case 598:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element598 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element598).Click += this.ServiceSort_Click;
                }
                break;
            case 599:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element599 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element599).Click += this.ServiceSort_Click;
                }
                break;
            case 600:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element600 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element600).Click += this.ServiceSort_Click;
                }
                break;
            case 601:
                {
                    this.ServiceProcessIdHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 602:
                {
                    this.ServiceDependenciesHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 603:
                {
                    this.ServiceStartNameHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 604:
                {
                    this.ServiceStartModeHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 605:
                {
                    this.ServiceStateHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 606:
                {
                    this.ServiceNameHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 607:
                {
                    this.ServiceDisplayNameHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 608:
                {
                    this.ServiceVisibleCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 609:
                {
                    this.ServiceSearchBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    this.ServiceSearchBox.TextChanged += this.ServiceFilter_Changed;
                }
                break;
            case 610:
                {
                    this.ServiceStateFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.ServiceStateFilter).SelectionChanged += this.ServiceFilter_Changed;
                }
                break;
            case 611:
                {
                    this.ServiceStartModeFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.ServiceStartModeFilter).SelectionChanged += this.ServiceFilter_Changed;
                }
                break;
            case 612:
                {
                    this.ServiceDisabledCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 613:
                {
                    this.ServiceStoppedCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 614:
                {
                    this.ServiceRunningCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 615:
                {
                    this.ServiceTotalCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 616:
                {
                    this.ServiceScanProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 617:
                {
                    this.ConnectServiceComputerButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ConnectServiceComputerButton).Click += this.ConnectServiceComputerButton_Click;
                }
                break;
            case 618:
                {
                    this.ExportServicesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ExportServicesButton).Click += this.ExportServicesButton_Click;
                }
                break;
            case 619:
                {
                    this.RefreshServicesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshServicesButton).Click += this.RefreshServicesButton_Click;
                }
                break;
            case 620:
                {
                    this.ServicePageTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 621:
                {
                    this.ServiceTargetText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 622:
                {
                    this.PcieSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 623:
                {
                    this.PcieDeviceTableViewport = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                }
                break;
            case 624:
                {
                    this.PcieList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 625:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element625 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)element625).DoubleTapped += this.PcieItem_DoubleTapped;
                    ((global::Microsoft.UI.Xaml.UIElement)element625).RightTapped += this.PcieItem_RightTapped;
                }
                break;
            case 626:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element626 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element626).Click += this.CopyDiagnosticTokenButton_Click;
                }
                break;
            case 627:
                {
                    this.DeviceScopeFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.DeviceScopeFilter).SelectionChanged += this.DeviceFilter_Changed;
                }
                break;
            case 628:
                {
                    this.DeviceClassFilter = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.DeviceClassFilter).SelectionChanged += this.DeviceFilter_Changed;
                }
                break;
            case 629:
                {
                    this.DeviceSearchBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    this.DeviceSearchBox.TextChanged += this.DeviceSearchBox_TextChanged;
                }
                break;
            case 630:
                {
                    this.PcieVisibleCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 631:
                {
                    this.PcieCriticalCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 632:
                {
                    this.PcieErrorCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 633:
                {
                    this.PcieWarningCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 634:
                {
                    this.PcieHealthyCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 635:
                {
                    this.PcieActionProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 636:
                {
                    this.RefreshPcieButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshPcieButton).Click += this.RefreshPcieButton_Click;
                }
                break;
            case 637:
                {
                    this.ScanPcieHardwareButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ScanPcieHardwareButton).Click += this.ScanPcieHardwareButton_Click;
                }
                break;
            case 638:
                {
                    this.GpuAdapterIdentityCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 639:
                {
                    this.GpuMemoryCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 640:
                {
                    this.GpuLiveTelemetryCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 641:
                {
                    this.GpuLiveTelemetryStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 642:
                {
                    this.GpuLiveTelemetryList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.GridView>(target);
                }
                break;
            case 644:
                {
                    this.GpuLiveTelemetryHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 645:
                {
                    this.GpuMemoryList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 647:
                {
                    this.GpuMemoryHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 648:
                {
                    this.GpuAdapterIdentityHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 649:
                {
                    this.GpuGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.GridView>(target);
                }
                break;
            case 651:
                {
                    this.StorageScrollViewer = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                }
                break;
            case 652:
                {
                    this.StorageSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 653:
                {
                    this.StorageDeepHealthCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 654:
                {
                    this.StoragePhysicalDisksCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 655:
                {
                    this.StorageDiskLayoutCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 656:
                {
                    this.DiskManagerList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 657:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element657 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)element657).RightTapped += this.DiskManagerItem_RightTapped;
                }
                break;
            case 658:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element658 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)element658).RightTapped += this.PartitionItem_RightTapped;
                }
                break;
            case 659:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element659 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)element659).RightTapped += this.PartitionItem_RightTapped;
                }
                break;
            case 660:
                {
                    this.RefreshStorageButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshStorageButton).Click += this.RefreshStorageButton_Click;
                }
                break;
            case 661:
                {
                    this.DiskList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 663:
                {
                    this.DeepStorageEventList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 665:
                {
                    this.DeepStorageVolumeList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 667:
                {
                    this.DeepStorageDiskList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 669:
                {
                    this.DeepStorageFindingList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 671:
                {
                    this.StorageHealthProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 672:
                {
                    this.StorageHealthWarningText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 673:
                {
                    this.StorageHealthEventText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 674:
                {
                    this.StorageHealthEventMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 675:
                {
                    this.StorageHealthVolumeText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 676:
                {
                    this.StorageHealthVolumeMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 677:
                {
                    this.StorageHealthTempText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 678:
                {
                    this.StorageHealthTempMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 679:
                {
                    this.StorageHealthOverallText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 680:
                {
                    this.StorageHealthFindingMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 681:
                {
                    this.PowerSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 682:
                {
                    this.PowerTabs = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                }
                break;
            case 683:
                {
                    this.PowerFindingsTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 684:
                {
                    this.PowerEventsTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 685:
                {
                    this.PowerWakeTimerList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 687:
                {
                    this.PowerBlockerList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 689:
                {
                    this.PowerEventList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 691:
                {
                    this.PowerBatteryList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 693:
                {
                    this.PowerWarningText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 694:
                {
                    this.PowerFindingList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 696:
                {
                    this.PowerFastStartupText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 697:
                {
                    this.PowerLastWakeText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 698:
                {
                    this.PowerBlockerText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 699:
                {
                    this.PowerBlockerMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 700:
                {
                    this.PowerWakeTimerText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 701:
                {
                    this.PowerWakeTimerMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 702:
                {
                    this.PowerSleepText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 703:
                {
                    this.PowerSleepMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 704:
                {
                    this.PowerBatteryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 705:
                {
                    this.PowerBatteryMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 706:
                {
                    this.PowerPlanText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 707:
                {
                    this.PowerPlanMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 708:
                {
                    this.PowerOverallText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 709:
                {
                    this.PowerFindingCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 710:
                {
                    this.PowerProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 711:
                {
                    this.RefreshPowerButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshPowerButton).Click += this.RefreshPowerButton_Click;
                }
                break;
            case 712:
                {
                    this.ToggleFastStartupButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ToggleFastStartupButton).Click += this.ToggleFastStartupButton_Click;
                }
                break;
            case 713:
                {
                    this.ToggleHibernateButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ToggleHibernateButton).Click += this.ToggleHibernateButton_Click;
                }
                break;
            case 714:
                {
                    this.BatteryReportButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.BatteryReportButton).Click += this.BatteryReportButton_Click;
                }
                break;
            case 715:
                {
                    this.ToggleHibernateButtonText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 716:
                {
                    this.ToggleFastStartupButtonText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 717:
                {
                    this.PerformanceSummaryGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 718:
                {
                    this.PerformanceTabs = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                }
                break;
            case 719:
                {
                    this.PerformanceFindingsTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 720:
                {
                    this.PerformanceTraceTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 721:
                {
                    this.PerformanceTraceCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 722:
                {
                    this.PerformanceTraceStatusTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 723:
                {
                    this.PerformanceTraceStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 724:
                {
                    this.PerformanceTraceStopCommandText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 725:
                {
                    this.PerformanceTraceStartCommandText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 726:
                {
                    this.PerformanceTraceProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 727:
                {
                    this.RefreshPerformanceTraceStatusButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshPerformanceTraceStatusButton).Click += this.RefreshPerformanceTraceStatusButton_Click;
                }
                break;
            case 728:
                {
                    this.StartPerformanceTraceButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.StartPerformanceTraceButton).Click += this.StartPerformanceTraceButton_Click;
                }
                break;
            case 729:
                {
                    this.StopPerformanceTraceButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.StopPerformanceTraceButton).Click += this.StopPerformanceTraceButton_Click;
                }
                break;
            case 730:
                {
                    this.CancelPerformanceTraceButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CancelPerformanceTraceButton).Click += this.CancelPerformanceTraceButton_Click;
                }
                break;
            case 731:
                {
                    this.PerformanceTraceDescriptionText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 732:
                {
                    this.PerformanceTraceModeText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 733:
                {
                    this.PerformanceTraceRiskText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 734:
                {
                    this.PerformanceTraceProfileComboBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.PerformanceTraceProfileComboBox).SelectionChanged += this.PerformanceTraceProfileComboBox_SelectionChanged;
                }
                break;
            case 735:
                {
                    this.PerformanceGpuList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 737:
                {
                    this.PerformanceNetworkList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 739:
                {
                    this.PerformanceDiskList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 741:
                {
                    this.PerformanceProcessList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 743:
                {
                    this.PerformanceWarningText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 744:
                {
                    this.PerformanceFindingList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 746:
                {
                    this.PerformanceGpuText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 747:
                {
                    this.PerformanceGpuMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 748:
                {
                    this.PerformanceNetworkText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 749:
                {
                    this.PerformanceNetworkMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 750:
                {
                    this.PerformanceDiskText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 751:
                {
                    this.PerformanceDiskMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 752:
                {
                    this.PerformancePacketLossText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 753:
                {
                    this.PerformancePingText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 754:
                {
                    this.PerformanceMemoryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 755:
                {
                    this.PerformanceMemoryMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 756:
                {
                    this.PerformanceCpuText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 757:
                {
                    this.PerformanceCpuMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 758:
                {
                    this.PerformanceOverallText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 759:
                {
                    this.PerformanceFindingCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 760:
                {
                    this.PerformanceProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 761:
                {
                    this.OpenPerformanceOverlayButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.OpenPerformanceOverlayButton).Click += this.OpenPerformanceOverlayButton_Click;
                }
                break;
            case 762:
                {
                    this.PerformanceLiveStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 763:
                {
                    this.HardwarePlatformIdentityGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 764:
                {
                    this.HardwareLivePerformanceCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 765:
                {
                    this.HardwarePlatformSecurityCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 766:
                {
                    this.RamList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 768:
                {
                    this.MemoryProfileEvidenceText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 769:
                {
                    this.MemoryProfileSpeedText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 770:
                {
                    this.MemoryProfileConfidenceText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 771:
                {
                    this.MemoryProfileStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 772:
                {
                    this.RamTotalText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 773:
                {
                    this.TpmManufacturerVersionText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 774:
                {
                    this.TpmPhysicalPresenceText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 775:
                {
                    this.TpmSpecDetailsText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 776:
                {
                    this.TpmSpecVersionText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 777:
                {
                    this.TpmReadyText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 778:
                {
                    this.TpmEnabledText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 779:
                {
                    this.TpmActivatedText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 780:
                {
                    this.TpmOwnedText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 781:
                {
                    this.TpmReadinessDetailText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 782:
                {
                    this.SecureBootText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 783:
                {
                    this.LiveTemperatureUpdatedPanelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 784:
                {
                    this.LiveGpuTelemetryList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 786:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element786 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element786).Click += this.GpuTelemetryToggle_Click;
                }
                break;
            case 788:
                {
                    this.LiveGpuTempPanelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 789:
                {
                    this.LiveGpuHotSpotPanelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 790:
                {
                    this.LiveGpuClockPanelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 791:
                {
                    this.LiveGpuNamePanelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 792:
                {
                    this.CpuCoreFrequencyToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CpuCoreFrequencyToggle).Click += this.CpuCoreFrequencyToggle_Click;
                }
                break;
            case 793:
                {
                    this.CpuCoreFrequencyPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 794:
                {
                    this.LiveCpuTelemetryList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 796:
                {
                    this.CpuCoreFrequencyList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.GridView>(target);
                }
                break;
            case 798:
                {
                    this.CpuCoreFrequencyCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 799:
                {
                    this.CpuCoreFrequencyChevron = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 800:
                {
                    this.CpuCoreFrequencySummaryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 801:
                {
                    this.CpuCoreFrequencyDetailText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 802:
                {
                    this.LiveCpuClockPanelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 803:
                {
                    this.LiveCpuClockPanelMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 804:
                {
                    this.LiveCpuTempPanelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 805:
                {
                    this.LiveCpuTempPanelMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 806:
                {
                    this.LiveGpuHotSpotText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 807:
                {
                    this.LiveTemperatureUpdatedText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 808:
                {
                    this.LiveGpuTemperatureText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 809:
                {
                    this.LiveGpuNameText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 810:
                {
                    this.LiveCpuClockText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 811:
                {
                    this.LiveCpuClockMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 812:
                {
                    this.LiveCpuTempText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 813:
                {
                    this.LiveCpuTempMetaText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 814:
                {
                    this.OpenTemperatureOverlayButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.OpenTemperatureOverlayButton).Click += this.OpenTemperatureOverlayButton_Click;
                }
                break;
            case 815:
                {
                    this.BoardModelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 816:
                {
                    this.BoardManufacturerText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 817:
                {
                    this.BoardVersionText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 818:
                {
                    this.BoardSerialText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 819:
                {
                    this.BoardBiosText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 820:
                {
                    this.BoardBiosDateText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 821:
                {
                    this.CpuNameText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 822:
                {
                    this.CpuPartNumberText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 823:
                {
                    this.CpuL3CacheText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 824:
                {
                    this.CpuL2CacheText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 825:
                {
                    this.CpuL1CacheText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 826:
                {
                    this.CpuFeatureText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 827:
                {
                    this.CpuCoreText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 828:
                {
                    this.CpuArchitectureText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 829:
                {
                    this.CpuManufacturerText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 830:
                {
                    this.OverviewAttentionCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 831:
                {
                    this.OverviewUpdateCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 832:
                {
                    this.OverviewHealthCardGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 833:
                {
                    this.OverviewRecentEventsCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 834:
                {
                    this.HardwareIdentityGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 835:
                {
                    this.OverviewGpuItemsPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 836:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element836 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element836).Click += this.OverviewOpenGpuButton_Click;
                }
                break;
            case 837:
                {
                    this.OverviewMemoryValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 838:
                {
                    this.OverviewMemoryMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 839:
                {
                    this.OverviewTpmValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 840:
                {
                    this.OverviewSecureBootValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 841:
                {
                    this.OverviewBoardValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 842:
                {
                    this.OverviewBiosValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 843:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element843 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element843).Click += this.OverviewOpenHardwareButton_Click;
                }
                break;
            case 844:
                {
                    this.OverviewCpuValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 845:
                {
                    this.OverviewCpuMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 846:
                {
                    this.OverviewCpuTemperatureText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 847:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element847 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element847).Click += this.OverviewOpenHardwareButton_Click;
                }
                break;
            case 848:
                {
                    this.RecentEventsList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 850:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element850 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element850).Click += this.OverviewOpenEventsButton_Click;
                }
                break;
            case 851:
                {
                    this.OverviewSystemEventsCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 852:
                {
                    this.OverviewDeviceManagerValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 853:
                {
                    this.OverviewDeviceManagerMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 854:
                {
                    this.OverviewDeviceManagerActionButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.OverviewDeviceManagerActionButton).Click += this.OverviewOpenPcieButton_Click;
                }
                break;
            case 855:
                {
                    this.OverviewPcieValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 856:
                {
                    this.OverviewPcieMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 857:
                {
                    this.OverviewPcieActionButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.OverviewPcieActionButton).Click += this.OverviewOpenPcieButton_Click;
                }
                break;
            case 858:
                {
                    this.OverviewEventValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 859:
                {
                    this.OverviewEventMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 860:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element860 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element860).Click += this.OverviewOpenEventsButton_Click;
                }
                break;
            case 861:
                {
                    this.OverviewDiskValue = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 862:
                {
                    this.OverviewDiskMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 863:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element863 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element863).Click += this.OverviewOpenStorageButton_Click;
                }
                break;
            case 864:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element864 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element864).Click += this.OpenUpdatesButton_Click;
                }
                break;
            case 865:
                {
                    this.OverviewUpdateCount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 866:
                {
                    this.OverviewUpdateState = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 867:
                {
                    this.OverviewAttentionItemsPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 868:
                {
                    this.OverviewAttentionHeadline = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 869:
                {
                    this.OverviewAttentionMeta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 870:
                {
                    this.RefreshButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshButton).Click += this.RefreshButton_Click;
                }
                break;
        }
        this._contentLoaded = true;
    }
}
