/*
 * Wraps a cached Package and its UserTargetedLayer for display, and adds the Status and
 * ErrorMessage that AppStoreDataManager.Install changes. The read-only properties and GetIcon
 * return Guid.Empty, an empty string or null when the wrapped object is null.
 */
using System;
using System.Drawing;
using AutomationMachine.Data;

namespace AutomationMachine.AppStore.Data
{
    internal class UIPackage
    {
        private readonly Package _package;
        private readonly UserTargetedLayer _userTargetedLayer;

        public Guid Id {
          get { return _package != null ? _package.Id : Guid.Empty; }
        }

        public string Name
        {
            get { return _package != null ? _package.Name : string.Empty; }
        }

        public string Description
        {
            get { return _package != null ? _package.Description : string.Empty; }
        }

        /// <summary>
        /// Starts as None, the enum's zero member, until someone assigns it.
        /// </summary>
        public UIPackageStatus Status { get; set; }

        public string ErrorMessage { get; set; }

        public string UserTargetedLayerName
        {
            get { return _userTargetedLayer != null ? _userTargetedLayer.Name : string.Empty; }
        }

        public UIPackage(Package package, UserTargetedLayer userTargetedLayer)
        {
            _package = package;
            _userTargetedLayer = userTargetedLayer;
        }

        public Image GetIcon()
        {
            return _package != null ? _package.GetIcon() : null;
        }
    }
}
