/*
 * Shows list items on a horizontal arc in 3D space. Items are grouped into columns of RowCount
 * rows, and each column sits _AngleOffset degrees further around the Y axis at distance _Radius.
 * ArrangeModels picks which items may play previews, fades columns far from the selected one, and
 * places every model and its reflection. It then animates the parent rotation so the arc turns
 * toward the selected column. AddRemoveModels slides the loaded window, which starts at
 * _ViewportIndex, as the selection moves, or rebuilds it through RepopulateView when the selection
 * jumps too far. EndInit must run before ArrangeModels, because ArrangeModels animates the
 * rotation that EndInit creates.
 */
namespace Ixdalio.WPF.Windows.Controls
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Data;
    using System;

    public class ArcList3D : List3D
    {
        /// <summary>
        /// _Radius is each column's distance from the Y axis, _AngleOffset is the angle in degrees
        /// between neighbouring columns, and _PaddingY is the vertical gap between rows.
        /// </summary>
        private double _Radius = 2.0, _AngleOffset = 35, _PaddingY = 0.1;
        /// <summary>
        /// _StartFadingItemsCount is the distance in columns from the selected column at which
        /// fading starts; _AfterLoadSelectedIndex is the selection wanted once items are loaded.
        /// </summary>
        private int _StartFadingItemsCount = 2, _AfterLoadSelectedIndex;
        /// <summary>
        /// _DisableMouseOverAnimation stays true from the start of a click animation until it
        /// completes, and SetMouseOverItem ignores hover changes while it is set.
        /// </summary>
        private bool _AnimateItemClick = true, _DisableMouseOverAnimation;
        /// <summary>
        /// This is the Y-axis rotation on _ParentModel. It is null until EndInit runs.
        /// </summary>
        private RotateTransform3D _ParentModelRotateTrans;

        public ArcList3D()
        {
        }

        /// <summary>
        /// RowCount defaults to 1 and divides indices in many places, so a value of 0 would throw
        /// DivideByZeroException.
        /// </summary>
        public static readonly DependencyProperty RowCountProperty =
            DependencyProperty.Register("RowCount", typeof(int),
                typeof(ArcList3D), new PropertyMetadata(1));

        /// <summary>
        /// CanPlayItem is raised once for each item the play pass checks; a handler decides through
        /// the event args whether that item may play its preview.
        /// </summary>
        public static readonly RoutedEvent CanPlayItemEvent =
            EventManager.RegisterRoutedEvent("CanPlayItem", RoutingStrategy.Bubble,
                typeof(CanPlayItemEventHandler), typeof(ArcList3D));
        /// <summary>
        /// ClearPlayItems is raised once at the start of every play pass, before any CanPlayItem.
        /// </summary>
        public static readonly RoutedEvent ClearPlayItemsEvent =
            EventManager.RegisterRoutedEvent("ClearPlayItem", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(ArcList3D));

        [System.Runtime.InteropServices.DllImport("amdscan.dll")]
        private static extern int UseMultipleVideoContexts();

        /// <summary>
        /// Creates the parent rotation at angle 0 after the base class has finished initializing;
        /// _ParentModel is used right after the base call.
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();

            _ParentModelRotateTrans =
                new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0));
            _ParentModel.Transform = _ParentModelRotateTrans;
        }

        /// <summary>
        /// Turns PlayPreview off on every loaded model that carries ArcListItemSettings, without
        /// raising any event; models without settings are skipped.
        /// </summary>
        public void StopPreview()
        {
            foreach(ModelVisual3D visualModel in _InnerVisualModels3D)
            {
                GeometryModel3D geoModel =
                    visualModel.Content as GeometryModel3D;
                ArcListItemSettings arcSettings =
                    GetItemTemplateSettings(geoModel);

                if (arcSettings != null)
                    arcSettings.PlayPreview = false;
            }
        }

        /// <summary>
        /// Runs the whole play pass again, so the CanPlayItem handlers are asked afresh.
        /// </summary>
        public void ResumePreview()
        {
            DetermineWhichItemsShouldPlay();
        }

        public double Radius
        {
            get { return _Radius; }
            set { _Radius = value; }
        }
        public double AngleOffset
        {
            get { return _AngleOffset; }
            set { _AngleOffset = value; }
        }
        public int StartFadingItemsCount
        {
            get { return _StartFadingItemsCount; }
            set { _StartFadingItemsCount = value; }
        }
        public bool AnimateItemClick
        {
            get { return _AnimateItemClick; }
            set { _AnimateItemClick = value; }
        }
        public int AfterLoadSelectedIndex
        {
            get { return _AfterLoadSelectedIndex; }
            set { _AfterLoadSelectedIndex = value; }
        }
        public int RowCount
        {
            get { return (int)GetValue(RowCountProperty); }
            set { SetValue(RowCountProperty, value); }
        }
        /// <summary>
        /// Gives the selected item's column relative to the window start, or -1 when nothing is
        /// selected. With SelectedIndex 10, _ViewportIndex 4 and RowCount 2 it is (10-4)/2 = 3.
        /// Integer division truncates toward zero, so an index just before the window gives 0.
        /// </summary>
        protected int ViewportSelectedColumn
        {
            get
            {
                if (SelectedIndex == -1)
                    return SelectedIndex;

                return (SelectedIndex - _ViewportIndex) / RowCount;
            }
        }
        /// <summary>
        /// Works the same way as ViewportSelectedColumn but for _PreviousSelectedIndex.
        /// ArrangeModels and AddRemoveModels compare the two to learn how far and which way the
        /// selection moved.
        /// </summary>
        protected int ViewportPreviousSelectedColumn
        {
            get
            {
                if (_PreviousSelectedIndex == -1)
                    return _PreviousSelectedIndex;

                return (_PreviousSelectedIndex - _ViewportIndex) / RowCount;
            }
        }

        /// <summary>
        /// After the base load, picks the first selection from the item count of the default view.
        /// </summary>
        protected override void LoadItemsIntoViewPort()
        {
            base.LoadItemsIntoViewPort();

            // The default view of any ItemsSource, a list or not, is a CollectionView.
            if (ItemsSource != null)
            {
                CollectionView listCollectionView =
                    CollectionViewSource.GetDefaultView(ItemsSource)
                    as CollectionView;

                // AfterLoadSelectedIndex is used only when the list holds more than twice that
                // many items; otherwise the middle item is chosen. With AfterLoadSelectedIndex 3
                // and 5 items, 5 > 6 fails and 5/2 = 2 is selected; with 7 items, 3 is selected.
                if (listCollectionView.Count > AfterLoadSelectedIndex * 2)
                {
                    SelectedIndex = AfterLoadSelectedIndex;
                }
                else if (listCollectionView.Count > 0)
                {
                    SelectedIndex = listCollectionView.Count / 2;
                }
                else
                    SelectedIndex = -1;
            }
        }

        /// <summary>
        /// When AnimateItemClick is set, the base click handling is put off until the scale-up
        /// animation completes; otherwise it runs at once.
        /// </summary>
        protected override void OnItemClicked()
        {
            if (AnimateItemClick)
            {
                // Scales the clicked model to 3 times its size over half a second.
                AnimateClickedItem(ViewportSelectedIndex, 3, 0.5);
            }
            else
                base.OnItemClicked();
        }

        /// <summary>
        /// index is a position in _VisualModel3DList. The first child of the model's
        /// Transform3DGroup must be the ScaleTransform3D, which MoveModelIntoPosition always adds
        /// first.
        /// </summary>
        private void AnimateClickedItem(int index, double scaleAmount, double seconds)
        {
            _DisableMouseOverAnimation = true;
            ExponentialDoubleAnimation scaleXAnimation =
                new ExponentialDoubleAnimation();
            scaleXAnimation.Duration =
                new Duration(TimeSpan.FromSeconds(seconds));
            scaleXAnimation.EdgeBehavior = EdgeBehavior.EaseIn;
            scaleXAnimation.Power = 2;
            scaleXAnimation.To = scaleAmount;

            ExponentialDoubleAnimation scaleYAnimation =
                scaleXAnimation.Clone() as ExponentialDoubleAnimation;

            // Only the X animation's completion is watched; both animations have the same
            // duration, so it marks the end of the click effect.
            scaleXAnimation.Completed += scaleAnimation_Completed;

            ModelVisual3D visualModel =
                _VisualModel3DList.Children[index] as ModelVisual3D;
            Transform3DGroup meshTransGroup =
                visualModel.Transform as Transform3DGroup;

            ScaleTransform3D meshScaleTrans =
                meshTransGroup.Children[0] as ScaleTransform3D;

            // HandoffBehavior.Compose starts from the value still running, such as a hover grow,
            // so the scale does not jump.
            meshScaleTrans.BeginAnimation(ScaleTransform3D.ScaleXProperty,
                scaleXAnimation, HandoffBehavior.Compose);
            meshScaleTrans.BeginAnimation(ScaleTransform3D.ScaleYProperty,
                scaleYAnimation, HandoffBehavior.Compose);
        }

        /// <summary>
        /// Clears the hover block again after the click animation ends. The base click is raised
        /// only if something is still selected at that moment.
        /// </summary>
        private void scaleAnimation_Completed(object sender, EventArgs e)
        {
            //Let the base class handle firing the event
            if (SelectedIndex >= 0)
                base.OnItemClicked();

            _DisableMouseOverAnimation = false;
        }

        public event CanPlayItemEventHandler CanPlayItem
        {
            add { AddHandler(CanPlayItemEvent, value); }
            remove { RemoveHandler(CanPlayItemEvent, value); }
        }
        public event RoutedEventHandler ClearPlayItems
        {
            add { AddHandler(ClearPlayItemsEvent, value); }
            remove { RemoveHandler(ClearPlayItemsEvent, value); }
        }

        /// <summary>
        /// Walks outward from the selected model, one step right and then one step left, asking the
        /// CanPlayItem handlers about each item. Once an item on one side is refused, every item
        /// further out on that side has its preview cleared without asking. With 5 loaded models
        /// and the selection at viewport index 2, the order is 2, then 3 and 1, then 4 and 0, after
        /// which the count reaches 5 and the loop stops.
        /// </summary>
        private void DetermineWhichItemsShouldPlay()
        {
            int i = 0, nItemsFound = 0;
            bool rightSideCheck = true, leftSideCheck = true;

            RaiseEvent(new RoutedEventArgs(ClearPlayItemsEvent, this));
            while (nItemsFound < _VisualModel3DList.Children.Count)
            {
                // The selected item is always asked first; its answer does not block either side.
                if (nItemsFound == 0)
                {
                    SetPlayItemInView(SelectedIndex, ViewportSelectedIndex);
                    nItemsFound++;
                }
                else
                {
                    i++;

                    bool foundEdge = false;

                    //Change the right hand side's mov states if the shuttle is moving right
                    if (ViewportSelectedIndex + i <
                        _VisualModel3DList.Children.Count
                        && SelectedIndex + i < Count)
                    {
                        if (rightSideCheck)
                        {
                            rightSideCheck =
                                SetPlayItemInView(
                                    SelectedIndex + i, ViewportSelectedIndex + i);
                        }
                        else
                        {
                            ClearPlayItemInView(SelectedIndex + i, ViewportSelectedIndex + i);
                        }

                        nItemsFound++;
                    }
                    else
                    {
                        foundEdge = true;
                    }

                    //Change the left hand side's mov states if the shuttle is moving left
                    if (ViewportSelectedIndex - i >= 0
                        && SelectedIndex - i >= 0)
                    {
                        if (leftSideCheck)
                        {
                            leftSideCheck =
                                SetPlayItemInView(
                                    SelectedIndex - i, ViewportSelectedIndex - i);
                        }
                        else
                        {
                            ClearPlayItemInView(SelectedIndex - i, ViewportSelectedIndex - i);
                        }
                        nItemsFound++;
                    }
                    else if (foundEdge)
                    {
                        //The edge has been found stop it here!
                        break;
                    }
                }
            }
        }

        protected override void ArrangeModels()
        {
            // The play pass indexes _InnerVisualModels3D, so it is skipped when nothing is loaded.
            if (_InnerVisualModels3D.Count > 0)
            {
                DetermineWhichItemsShouldPlay();
            }

            //Position inner models
            int i = 0;
            foreach (ModelVisual3D itemModel in _InnerVisualModels3D)
            {
                GeometryModel3D geoModel =
                    itemModel.Content as GeometryModel3D;

                ArcListItemSettings arcSettings =
                    GetItemTemplateSettings(geoModel);
                // Consecutive indices fill a column before moving on: with RowCount 2, models 0
                // and 1 form column 0 and models 2 and 3 form column 1.
                int column = i / RowCount;

                //Set fade properties
                if (arcSettings != null)
                {
                    // Columns at least StartFadingItemsCount away from the selected column fade,
                    // and their back face also gets the front material; nearer columns lose the
                    // back material. With the selected column at 3 and a count of 2, columns 0 and
                    // 1 fade left, 2 to 4 are plain, and 5 onward fade right.
                    if (column < ViewportSelectedColumn)
                    {
                        if (ViewportSelectedColumn - column >=
                            StartFadingItemsCount)
                        {
                            geoModel.BackMaterial = geoModel.Material;
                            arcSettings.ItemFadeState = ItemFadeState.FadeLeft;
                        }
                        else
                        {
                            geoModel.BackMaterial = null;
                            arcSettings.ItemFadeState = ItemFadeState.None;
                        }
                    }
                    else if (column == ViewportSelectedColumn)
                    {
                        geoModel.BackMaterial = null;
                        arcSettings.ItemFadeState = ItemFadeState.None;
                    }
                    else
                    {
                        if (column - ViewportSelectedColumn >=
                            StartFadingItemsCount)
                        {
                            geoModel.BackMaterial = geoModel.Material;
                            arcSettings.ItemFadeState = ItemFadeState.FadeRight;
                        }
                        else
                        {
                            geoModel.BackMaterial = null;
                            arcSettings.ItemFadeState = ItemFadeState.None;
                        }
                    }
                }

                // Each model is placed at once with no animation; the turning motion comes only
                // from the parent rotation below.
                MoveModelIntoPosition(itemModel, i, false);
                i++;
            }

            if (IsReflectingModels)
            {
                ArrangeReflectionModels();
            }

            //Position the parent model
            {
                // The parent angle uses the same formula as GetAngleForItem, moving from the
                // previous selected column to the current one. With _ViewportIndex 4 and
                // _AngleOffset 35, going from column 1 to 2 animates from 360-5*35 = 185 to
                // 360-6*35 = 150 over one second.
                ExponentialDoubleAnimation angleAnimation
                    = new ExponentialDoubleAnimation();
                angleAnimation.Duration =
                    new Duration(TimeSpan.FromSeconds(1));
                angleAnimation.EdgeBehavior = EdgeBehavior.EaseOut;
                angleAnimation.Power = 2;
                angleAnimation.From = 360 - (_ViewportIndex +
                                                ViewportPreviousSelectedColumn) *
                                                _AngleOffset;
                angleAnimation.To = 360 - (_ViewportIndex +
                                                ViewportSelectedColumn) *
                                                _AngleOffset;

                // Both handlers run hit testing again, so the hovered item stays correct while the
                // arc turns under a mouse that is not moving.
                angleAnimation.Completed +=
                    angleAnimation_Completed;
                angleAnimation.CurrentTimeInvalidated +=
                    angleAnimation_CurrentTimeInvalidated;

                _ParentModelRotateTrans.Rotation.BeginAnimation(
                    AxisAngleRotation3D.AngleProperty, angleAnimation, HandoffBehavior.Compose);
            }
        }

        /// <summary>
        /// index is the item's position in the items source, and viewIndex is its loaded model. The
        /// method returns true only when the model has settings, the default view is a
        /// ListCollectionView, and the handlers leave CanPlay true. When settings or the view are
        /// missing, it returns false and leaves PlayPreview untouched.
        /// </summary>
        private bool SetPlayItemInView(int index, int viewIndex)
        {
            bool bSet = false;
            GeometryModel3D geoModel =
                _InnerVisualModels3D[viewIndex].Content as GeometryModel3D;
            ArcListItemSettings arcSettings =
                GetItemTemplateSettings(geoModel);

            if (arcSettings != null)
            {
                ListCollectionView listCollectionView =
                    CollectionViewSource.GetDefaultView(ItemsSource)
                    as ListCollectionView;

                if (listCollectionView != null)
                {
                    object item = listCollectionView.GetItemAt(index);

                    CanPlayItemRoutedEventArgs e =
                        new CanPlayItemRoutedEventArgs(CanPlayItemEvent,
                            this, item, arcSettings.PlayPreview);
                    RaiseEvent(e);

                    // Stores the handlers' answer on the item and returns the same value, so the
                    // caller can decide whether to keep asking along this side.
                    bSet = arcSettings.PlayPreview = e.CanPlay;
                }
            }

            return bSet;
        }

        /// <summary>
        /// Turns the model's preview off without raising CanPlayItem; this is used for items beyond
        /// a refused one.
        /// </summary>
        private void ClearPlayItemInView(int index, int viewIndex)
        {
            GeometryModel3D geoModel =
                _InnerVisualModels3D[viewIndex].Content as GeometryModel3D;
            ArcListItemSettings arcSettings =
                GetItemTemplateSettings(geoModel);

            if (arcSettings != null)
            {
                arcSettings.PlayPreview = false;
            }
        }

        /// <summary>
        /// Keeps the hover state in step with the moving geometry on every tick of the arc
        /// rotation.
        /// </summary>
        private void angleAnimation_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            if (MouseOverItem != null)
            {
                Point mousePos =
                    Mouse.GetPosition(this);
                HandleMouseMove(mousePos);
            }
        }

        /// <summary>
        /// One last hover check at the final angle, since the arc may have stopped under a
        /// different item.
        /// </summary>
        private void angleAnimation_Completed(object sender, EventArgs e)
        {
            if (MouseOverItem != null)
            {
                Point mousePos =
                    Mouse.GetPosition(this);
                HandleMouseMove(mousePos);
            }
        }

        /// <summary>
        /// Only ContentTemplate content carries settings. The method follows the material's
        /// VisualBrush to its ContentPresenter and reads the ItemModelData Tag that CreateItemBrush
        /// filled in. For any other content type it returns null, which every caller uses to skip
        /// the item.
        /// </summary>
        private ArcListItemSettings GetItemTemplateSettings(GeometryModel3D geoModel)
        {
            ArcListItemSettings arcSettings = null;
            if (ItemContentType == ItemContentType.ContentTemplate)
            {
                DiffuseMaterial diffuseMaterial =
                    geoModel.Material as DiffuseMaterial;
                VisualBrush visualBrush =
                    diffuseMaterial.Brush as VisualBrush;
                ContentPresenter presenter =
                    visualBrush.Visual as ContentPresenter;
                ItemModelData itemModelData =
                    presenter.Content as ItemModelData;
                arcSettings = (itemModelData.Tag as ArcListItemSettings);
            }

            return arcSettings;
        }

        /// <summary>
        /// colSize is the number of columns the window holds. Moving toward the start adds items in
        /// front and trims the back; moving toward the end appends items and drops the front.
        /// </summary>
        protected override void AddRemoveModels()
        {
            int colSize = ViewSize / RowCount;
            // Nothing is shifted on the first selection or while the window is empty.
            if (_PreviousSelectedIndex >= 0 &&
                _InnerVisualModels3D.Count > 0)
            {
                //User is moving to the front, there are items to remove
                if (_PreviousSelectedIndex > SelectedIndex
                    && ViewportSelectedColumn < AddMoreItemsCount)
                {
                    //If there are more items to the left, add more to the left
                    if (_ViewportIndex > 0)
                    {
                        CollectionView listCollectionView =
                            CollectionViewSource.GetDefaultView(ItemsSource)
                            as CollectionView;

                        // Counts how many columns the selection moved left; both columns are still
                        // measured against the old _ViewportIndex.
                        int nCount =
                            ViewportPreviousSelectedColumn
                            - ViewportSelectedColumn;

                        //Selected index is far off, repopulate this view
                        if (ViewportSelectedColumn < 0 ||
                            ViewportSelectedColumn > ViewSize / RowCount)
                        {
                            RepopulateView(listCollectionView);
                            return;
                        }
                        else
                        {
                            nCount = nCount * RowCount;
                        }

                        // Shifts the window back by the moved items. With RowCount 2, a move from
                        // column 2 to column 1 and _ViewportIndex 6, nCount is 2, so the window
                        // starts at 4 and items 4 and 5 go in at positions 0 and 1.
                        _ViewportIndex -= nCount;

                        // Clamps at the start of the list. With _ViewportIndex 1 and nCount 2 the
                        // result is -1, so nCount becomes 1 and the window starts at 0.
                        if (_ViewportIndex < 0)
                        {
                            nCount += _ViewportIndex;
                            _ViewportIndex = 0;
                        }

                        for (int i = 0; i < nCount; i++)
                        {
                            object objItem =
                                listCollectionView.GetItemAt(_ViewportIndex + i);
                            InsertItemToViewPort(i, _ViewportIndex + i, objItem);

                            // Each front insert that pushes the count past ViewSize drops the last
                            // model, keeping the window size fixed.
                            if (_InnerVisualModels3D.Count > ViewSize)
                                RemoveItemFromViewPort(_InnerVisualModels3D.Count - 1);
                        }
                    }
                }
                //User is moving to the back, there are items to remove
                else if (_PreviousSelectedIndex < SelectedIndex &&
                            ((ViewportSelectedColumn + AddMoreItemsCount) >
                            colSize) &&
                            (_ViewportIndex + colSize) < Count)
                {
                    CollectionView listCollectionView =
                        CollectionViewSource.GetDefaultView(ItemsSource)
                        as CollectionView;

                    //Selected index is far off, repopulate this view
                    if (SelectedIndex >= _ViewportIndex + ViewSize)
                    {
                        RepopulateView(listCollectionView);
                        return;
                    }

                    // Takes the number of columns moved times RowCount, capped by the items left
                    // after the previous selection. With RowCount 1 and a move from column 5 to 6,
                    // one item is appended and one dropped.
                    int nCount =
                        Math.Min(
                            (ViewportSelectedColumn - ViewportPreviousSelectedColumn) *
                            RowCount,
                        Count - _PreviousSelectedIndex
                        );
                    int itemToInsertIndex = _ViewportIndex + ViewSize;
                    for (int i = 0; i < nCount; i++)
                    {
                        // Near the end of the list there may be nothing left to append, but the
                        // front model is still removed and the window start still advances.
                        if (itemToInsertIndex <
                            listCollectionView.Count)
                        {
                            object objItem =
                                listCollectionView.GetItemAt(itemToInsertIndex);
                            InsertItemToViewPort(_InnerVisualModels3D.Count, itemToInsertIndex, objItem);
                            itemToInsertIndex++;
                        }

                        RemoveItemFromViewPort(0);
                        _ViewportIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Clears every model list and loads ViewSize items starting about half a window before the
        /// selection.
        /// </summary>
        private void RepopulateView(CollectionView view)
        {
            _VisualModel3DList.Children.Clear();
            _ReflectedVisualModel3DList.Children.Clear();
            _InnerVisualModels3D.Clear();

            // Math.Max keeps the start at 0 or above. With SelectedIndex 11, ViewSize 8 and
            // RowCount 3, the start is 11-4 = 7, rounded down to 6 by the next line, and the end
            // is 14, capped at Count.
            int newIndex = Math.Max(SelectedIndex - ViewSize / 2, 0);
            newIndex -= (newIndex % RowCount); //Shortens the list by a column
            _ViewportIndex = newIndex;

            int endIndex = newIndex + ViewSize;
            if (endIndex > Count)
                endIndex = Count;

            for (int i = newIndex; i < endIndex; i++)
            {
                InsertItemToViewPort(_InnerVisualModels3D.Count, i, view.GetItemAt(i));
            }
        }

        protected override Brush CreateItemBrush(object item, int indexOfItem)
        {
            // Each ItemModelData gets a new ArcListItemSettings in its Tag; this is the object
            // GetItemTemplateSettings later finds through the brush.
            Brush itemBrush =
                base.CreateItemBrush(item, indexOfItem);

            //Create a container for the UIElement..
            if (item is ItemModelData)
            {
                (item as ItemModelData).Tag =
                    new ArcListItemSettings();
            }

            return itemBrush;
        }

        protected override ModelVisual3D AddReflectionModel(
            int indexToAdd, int indexOfItem, Brush itemBrush)
        {
            ModelVisual3D itemModel = null;

            //Add a new Reflective Model if needed
            if ((indexOfItem % RowCount) == RowCount - 1)
            {
                Brush brush = itemBrush.Clone();
                DiffuseMaterial material =
                    new DiffuseMaterial(brush);

                itemModel = new ModelVisual3D();
                Color color =
                    Color.FromArgb(100, 0, 0, 0);
                // The overlay goes from black to black at alpha 100 and is layered over a clone of
                // the item brush to darken the reflection.
                LinearGradientBrush lgb =
                    new LinearGradientBrush(Colors.Black, color, new Point(0.5, 0.1), new Point(0.5, 1));
                lgb.Freeze();

                DiffuseMaterial transMat =
                    new DiffuseMaterial(lgb);

                MaterialGroup materialGroup =
                    new MaterialGroup();
                materialGroup.Children.Add(material);
                materialGroup.Children.Add(transMat);

                GeometryModel3D geoModel =
                    new GeometryModel3D(ItemsMesh, materialGroup);

                itemModel.Content = geoModel;
                // The reflection's slot is the item's column; an index past the end is clamped so
                // the model is appended. With RowCount 2, indexToAdd 5 maps to slot 2.
                int indexToInsertModel = indexToAdd / RowCount;

                if (indexToInsertModel > _ReflectedVisualModel3DList.Children.Count - 1)
                    indexToInsertModel = _ReflectedVisualModel3DList.Children.Count;

                _ReflectedVisualModel3DList.Children.Insert(indexToInsertModel, itemModel);
            }

            return itemModel;
        }

        /// <summary>
        /// Removes the model from both the visual list and the inner list, and removes its
        /// reflection too when reflections are on.
        /// </summary>
        protected override void RemoveItemFromViewPort(int viewIndex)
        {
            ItemModelVisual3D itemModel =
                _InnerVisualModels3D[viewIndex] as ItemModelVisual3D;

            _VisualModel3DList.Children.Remove(itemModel);
            _InnerVisualModels3D.Remove(itemModel);

            if (IsReflectingModels && itemModel._ReflectedModel != null)
            {
                _ReflectedVisualModel3DList.Children.Remove(itemModel._ReflectedModel);
            }
        }

        /// <summary>
        /// Reflections are stored one per column, so their list position is passed directly as the
        /// column.
        /// </summary>
        private void ArrangeReflectionModels()
        {
            int i = 0;
            foreach (ModelVisual3D itemModel in _ReflectedVisualModel3DList.Children)
            {
                MoveModelIntoPosition(itemModel, i, true);
                i++;
            }
        }
        /// <summary>
        /// Builds a new transform each time, so any animated scale goes back to 1. The order is
        /// scale, turn by 90 minus the item angle, then move onto the arc. A reflection then gets a
        /// Y mirror, which flips it below the floor. Click and hover animations rely on the scale
        /// staying at Children[0].
        /// </summary>
        private void MoveModelIntoPosition(ModelVisual3D itemModel, int index, bool forReflected)
        {
            Transform3DGroup transformGroup =
                new Transform3DGroup();

            double angle = GetAngleForItem(index, forReflected);
            transformGroup.Children.Add(new ScaleTransform3D(
                new Vector3D(1, 1, 1)));

            transformGroup.Children.Add(new RotateTransform3D(
                new AxisAngleRotation3D(new Vector3D(0, 1, 0), 90 - angle)));
            transformGroup.Children.Add(new TranslateTransform3D(GetTranslationOffsetItem(index, forReflected)));

            if (forReflected)
            {
                transformGroup.Children.Add(new ScaleTransform3D(
                    new Vector3D(1, -1, 1)));
            }

            itemModel.Transform = transformGroup;
        }

        private void AddFade(Grid gridParent, bool fadeRight)
        {
            Color clear = new Color();
            clear.A = 0;
            clear.R = 0; clear.G = 0; clear.B = 0;
            System.Windows.Shapes.Rectangle rect =
                new System.Windows.Shapes.Rectangle();

            if (fadeRight)
            {
                rect.Fill =
                    new LinearGradientBrush(clear, Colors.Black, 0);
            }
            else
            {
                rect.Fill =
                    new LinearGradientBrush(Colors.Black, clear, 0);
            }

            gridParent.Children.Add(rect);
        }
        private void ClearFadeIfNeeded(Grid gridParent)
        {
            if (gridParent != null &&
                gridParent.Children.Count > 1)
                gridParent.Children.RemoveAt(1);
        }

        /// <summary>
        /// Grows the current hover model to 1.3 on enter, or returns it to 1 on leave, over 0.2
        /// seconds. It acts on _MouseOverItem, so the caller must set that field before calling.
        /// </summary>
        private void AnimateMouseOverItem(ItemModelVisual3D item, bool mouseIn)
        {
            ExponentialDoubleAnimation growAnimation =
                new ExponentialDoubleAnimation();
            growAnimation.Duration =
                new Duration(TimeSpan.FromSeconds(0.2));
            growAnimation.EdgeBehavior = EdgeBehavior.EaseOut;
            growAnimation.Power = 4;

            if (mouseIn == false)
            {
                growAnimation.To = 1;
            }
            else
            {
                growAnimation.To = 1.3;
            }

            Transform3DGroup meshTransGroup =
                _MouseOverItem.Transform as Transform3DGroup;
            ScaleTransform3D meshScaleTrans =
                meshTransGroup.Children[0] as ScaleTransform3D;

            meshScaleTrans.BeginAnimation(ScaleTransform3D.ScaleXProperty,
                growAnimation, HandoffBehavior.Compose);
            meshScaleTrans.BeginAnimation(ScaleTransform3D.ScaleYProperty,
                growAnimation, HandoffBehavior.Compose);

            //Animate reflected model if there is one
            if (IsReflectingModels)
            {
                // The reflection is found by column, and only bottom-row items have one; index -1
                // means the model is not in the visual list.
                int index =
                    _VisualModel3DList.Children.IndexOf(_MouseOverItem);
                int column = (index / RowCount);
                int row = (index % RowCount);

                if (index != -1 && row == RowCount - 1)
                {
                    ModelVisual3D itemModel =
                        _ReflectedVisualModel3DList.Children[column] as ModelVisual3D;
                    Transform3DGroup reflectMeshTransGroup =
                        itemModel.Transform as Transform3DGroup;
                    ScaleTransform3D reflectMeshScaleTrans =
                        reflectMeshTransGroup.Children[0] as ScaleTransform3D;

                    reflectMeshScaleTrans.BeginAnimation(ScaleTransform3D.ScaleXProperty,
                        growAnimation, HandoffBehavior.Compose);
                    reflectMeshScaleTrans.BeginAnimation(ScaleTransform3D.ScaleYProperty,
                        growAnimation, HandoffBehavior.Compose);

                    // Also moves the reflection's scale centre Y to -0.8 on enter and back to 0 on
                    // leave, over 0.1 seconds.
                    ExponentialDoubleAnimation yAnimation =
                        new ExponentialDoubleAnimation();
                    yAnimation.Duration =
                        new Duration(TimeSpan.FromSeconds(0.1));
                    yAnimation.EdgeBehavior = EdgeBehavior.EaseOut;
                    yAnimation.Power = 4;
                    if (mouseIn == false)
                    {
                        yAnimation.To = 0;
                    }
                    else
                    {
                        yAnimation.To = -0.8;
                    }

                    reflectMeshScaleTrans.BeginAnimation(ScaleTransform3D.CenterYProperty, yAnimation,
                        HandoffBehavior.Compose);
                }
            }
        }

        /// <summary>
        /// Hover changes are ignored while a click animation runs. The old item shrinks while it is
        /// still in _MouseOverItem, the item's data is published as MouseOverItem, and then the new
        /// item grows.
        /// </summary>
        protected override void SetMouseOverItem(ItemModelVisual3D item)
        {
            if (item != _MouseOverItem && !_DisableMouseOverAnimation)
            {
                if (_MouseOverItem != null)
                {
                    AnimateMouseOverItem(_MouseOverItem, false);
                }

                if (item != null)
                {
                    SetValue(MouseOverItemPropertyKey, item.Data);
                }
                else
                    SetValue(MouseOverItemPropertyKey, null);
                _MouseOverItem = item;

                if (_MouseOverItem != null)
                {
                    AnimateMouseOverItem(_MouseOverItem, true);
                }
            }
        }

        /// <summary>
        /// Finds the point on a circle of radius _Radius in the XZ plane at the item's angle; with
        /// radius 2 at 90 degrees, x is about 0 and z is 2.
        /// </summary>
        private Vector3D GetTranslationOffsetItem(int index, bool forReflected)
        {
            double angleRadians =
                Math.PI * GetAngleForItem(index, forReflected) / 180;
            double xNew =
                _Radius * Math.Cos(angleRadians),
                zNew = _Radius * Math.Sin(angleRadians);

            Vector3D offset;

            // A reflection is lifted one mesh height plus 0.05 before the Y mirror, so after
            // mirroring it sits that far below the floor.
            if (forReflected)
            {
                offset =
                    new Vector3D(xNew, (ItemsMesh.Bounds.SizeY + 0.05), zNew);
            }
            else
            {
                // Row 0 is the highest row and the last row sits at y = 0. With RowCount 3, row 0
                // is at 2*(SizeY + 0.1).
                int row = (index % RowCount);
                offset =
                    new Vector3D(xNew, (RowCount - row - 1) * (ItemsMesh.Bounds.SizeY + _PaddingY), zNew);
            }

            return offset;
        }

        /// <summary>
        /// Reflections pass their column directly, while items turn their index into a column. With
        /// _ViewportIndex 0, column 2 and _AngleOffset 35, the angle is 360-70 = 290.
        /// </summary>
        private double GetAngleForItem(int index, bool forReflected)
        {
            int column;
            if (!forReflected)
                column = (index / RowCount);
            else
                column = index;

            double angle =
                360 - (_ViewportIndex * _AngleOffset + column * _AngleOffset);

            return angle;
        }
    }
}
