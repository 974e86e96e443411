/*
 * Fills a window with one app's cameras in two grids: every parsed camera, and the cameras whose
 * id appears in the app's LostCam. The grid titles carry counts and are bound through a small view
 * model, and the window title is the app name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GalsaVex
{
    /// <summary>
    /// Interaction logic for cameralistwindow.xaml
    /// </summary>
    public partial class CameraListWindow : Window
    {
        public CameraListWindow(AppModel appModel)
        {
            InitializeComponent();
            var model = new DataListViewModel();
            model.AllCameraTitle = string.Format("All Camera List ({0} camera)", appModel.Cameras.Count);
            // This counts lost ids, so it can differ from the lost grid's rows when an id matches
            // no camera.
            model.LostConnectCameraTitle = string.Format("Lost Connect Camera List ({0} camera)", appModel.LostCam.Length);
            this.DataContext = model;
            Title = appModel.name;
            dgCamera.ItemsSource = appModel.Cameras;
            // The lost grid keeps the order of Cameras, not the order of the ids in lost_cam.
            dgLostConnectCamera.ItemsSource = appModel.Cameras.Where(x => appModel.LostCam.Contains(x.id)).ToList();
        }
    }

    /// <summary>
    /// These properties raise no change events, so they are assigned before the model becomes the
    /// DataContext.
    /// </summary>
    public class DataListViewModel: BindableBase
    {
        public string AllCameraTitle { get; set; }
        public string LostConnectCameraTitle { get; set; }
    }
}
