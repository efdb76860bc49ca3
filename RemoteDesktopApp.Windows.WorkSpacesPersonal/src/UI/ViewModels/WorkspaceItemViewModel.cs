/*
 * Wraps one stored registration entity as a row of the workspace selector dropdown, exposing
 * display text, a color picker and rename state for binding. The constructor turns each optional
 * callback into a command, so the owner supplies the actions while the item only tracks UI state
 * and passes the registration code on, most commands emitting a menu-click metric first. Renaming
 * runs BeginRename, then either the commit or the cancel command, all sharing EditingName and
 * IsRenaming. Picking a color writes straight into the entity's Color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using WorkspacePalette = TorteRio.UI.WorkspacePalette;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using TorteRio.UI;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels
{
    /// <summary>
    /// ViewModel for individual workspace item in the workspace selector dropdown.
    /// </summary>
    public class WorkspaceItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// May be null; it is passed as-is to each MenuClickMetrics.Emit call.
        /// </summary>
        private readonly IMetricsSink? _metricsSink;

        private bool _isColorPickerOpen;
        private bool _isRenaming;
        /// <summary>
        /// Text bound to the rename box; seeded from DisplayName in the constructor and again on
        /// each BeginRename, so an old edit never carries into a new rename.
        /// </summary>
        private string? _editingName;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Builds an item with no callbacks: the rename commands do nothing, color picking still
        /// changes the entity's Color, and the select, remove and set-default commands are left
        /// null.
        /// </summary>
        public WorkspaceItemViewModel(RegistrationCodePersistenceEntity entity, bool isDefault)
            : this(entity, isDefault, null, null, null)
        {
        }

        public WorkspaceItemViewModel(RegistrationCodePersistenceEntity entity, bool isDefault,
            Action<string>? selectCallback, Action<string, string?>? renameCallback, Action<string>? removeCallback,
            Action<string>? setDefaultCallback = null,
            Action<string, string>? pickColorCallback = null,
            IMetricsSink? metricsSink = null)
        {
            ThrowIf.Argument.IsNull(entity, nameof(entity));
            Entity = entity;
            IsDefault = isDefault;
            // Must come after Entity is assigned, since DisplayName reads the entity.
            _editingName = DisplayName;
            _metricsSink = metricsSink;

            if (selectCallback != null)
            {
                SelectCommand = new RelayCommand(() =>
                {
                    MenuClickMetrics.Emit(_metricsSink, "SelectWorkSpace");
                    selectCallback(RegistrationCode);
                });
            }

            if (renameCallback != null)
            {
                BeginRenameCommand = new RelayCommand(BeginRename);
                CommitRenameCommand = new RelayCommand(() =>
                {
                    // Blank or whitespace-only input becomes null, otherwise the text is trimmed,
                    // so "  Lab  " is sent as "Lab". IsRenaming is cleared before the callback
                    // runs, and this command itself leaves the entity unchanged.
                    var newName = string.IsNullOrWhiteSpace(EditingName) ? null : EditingName.Trim();
                    IsRenaming = false;
                    renameCallback(RegistrationCode, newName);
                });
                CancelRenameCommand = new RelayCommand(() =>
                {
                    // Restores the shown name so the box does not keep the discarded edit.
                    EditingName = DisplayName;
                    IsRenaming = false;
                });
            }
            else
            {
                // Without a rename callback the three rename commands are no-ops, so bindings
                // still get a non-null command.
                BeginRenameCommand = new RelayCommand(() => { });
                CommitRenameCommand = new RelayCommand(() => { });
                CancelRenameCommand = new RelayCommand(() => { });
            }

            if (removeCallback != null)
            {
                RemoveCommand = new RelayCommand(() =>
                {
                    MenuClickMetrics.Emit(_metricsSink, "RemoveWorkSpace");
                    removeCallback(RegistrationCode);
                });
            }

            if (setDefaultCallback != null)
            {
                // Can execute only while this item is not the default; IsDefault is fixed at
                // construction, so the answer never changes for this instance.
                SetDefaultCommand = new RelayCommand(() =>
                {
                    MenuClickMetrics.Emit(_metricsSink, "SetDefaultWorkSpace");
                    setDefaultCallback(RegistrationCode);
                }, () => !IsDefault);
            }

            ToggleColorPickerCommand = new RelayCommand(() => IsColorPickerOpen = !IsColorPickerOpen);

            // Parameter is the hex color string of the chosen swatch.
            PickColorCommand = new RelayCommand<string>(hex =>
            {
                // A null or empty parameter is ignored, leaving color, picker state and callback
                // untouched.
                if (string.IsNullOrEmpty(hex))
                    return;

                // Writes into the shared entity through the Color setter, then closes the picker
                // and emits the metric; the optional callback runs last.
                Color = hex;
                IsColorPickerOpen = false;
                MenuClickMetrics.Emit(_metricsSink, "ChangeWorkSpaceColor");

                // Callback receives the registration code and the newly chosen color
                pickColorCallback?.Invoke(RegistrationCode, hex);
            });
        }

        public RegistrationCodePersistenceEntity Entity { get; }
        public string RegistrationCode => Entity.RegistrationCode;

        /// <summary>
        /// The name used when the user hasn't set a custom description: the entity's
        /// org name, or the raw code if the org name is empty.
        /// </summary>
        public string FallbackName => string.IsNullOrWhiteSpace(Entity.OrgName)
            ? Entity.RegistrationCode
            : Entity.OrgName;

        /// <summary>
        /// The name to show: the user's custom description if set, otherwise <see cref="FallbackName"/>.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(Entity.CustomDescription)
            ? FallbackName
            : Entity.CustomDescription;

        /// <summary>
        /// Secondary display line: the registration code followed by the region tag,
        /// separated by " · ". When no region is available, falls back to the code alone.
        /// </summary>
        public string MetaDisplay
        {
            get
            {
                var region = RegionDisplay;
                // A code C with region R shows as "C · R"; with no region it shows just "C".
                return string.IsNullOrEmpty(region) ? RegistrationCode : RegistrationCode + " · " + region;
            }
        }

        /// <summary>
        /// The display form of this code's region, else the region key from
        /// <c>RegistrationCodeParser.GetRegionKey</c>. Empty when neither is available.
        /// </summary>
        public string RegionDisplay
        {
            get
            {
                // Tries the display form first, then the raw key, and ends in an empty string, so
                // this never returns null.
                return RegistrationCodeParser.DeriveDisplayRegion(RegistrationCode)
                    ?? RegistrationCodeParser.GetRegionKey(RegistrationCode)
                    ?? string.Empty;
            }
        }

        public bool IsDefault { get; }

        public string Color
        {
            get => Entity.Color;
            private set
            {
                // Skips both the write and the change event when the color is unchanged.
                if (Entity.Color == value) return;
                Entity.Color = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Color palette exposed for the color picker grid.
        /// </summary>
        public IReadOnlyList<string> ColorPalette => WorkspacePalette.Colors;

        public bool IsColorPickerOpen
        {
            get => _isColorPickerOpen;
            set
            {
                if (_isColorPickerOpen == value) return;
                _isColorPickerOpen = value;
                OnPropertyChanged();
            }
        }

        public ICommand ToggleColorPickerCommand { get; }
        public ICommand PickColorCommand { get; }

        public bool IsRenaming
        {
            get => _isRenaming;
            private set
            {
                if (_isRenaming == value) return;
                _isRenaming = value;
                OnPropertyChanged();
                // IsNotRenaming is computed from the field, so its change must be raised here too
                // or bindings to it go stale.
                OnPropertyChanged(nameof(IsNotRenaming));
            }
        }

        public bool IsNotRenaming => !_isRenaming;

        public string? EditingName
        {
            get => _editingName;
            set
            {
                if (_editingName == value) return;
                _editingName = value;
                OnPropertyChanged();
            }
        }

        public ICommand BeginRenameCommand { get; }
        public ICommand CommitRenameCommand { get; }
        public ICommand CancelRenameCommand { get; }
        public ICommand SelectCommand { get; }
        public ICommand RemoveCommand { get; }
        public ICommand SetDefaultCommand { get; }

        /// <summary>
        /// Emits the metric, reseeds EditingName from DisplayName, then shows the editor, so the
        /// box opens holding the current name.
        /// </summary>
        private void BeginRename()
        {
            MenuClickMetrics.Emit(_metricsSink, "RenameWorkSpace");
            EditingName = DisplayName;
            IsRenaming = true;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
