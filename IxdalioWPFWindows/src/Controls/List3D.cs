namespace Ixdalio.WPF.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.Effects;
    using System.Windows.Controls;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.ComponentModel;
    //Binding NOTES: When a binding is evaluated, WPF attempts to find the source value by running the following three steps in order until it successfully locates the source value: 
    //See http://msdn.microsoft.com/en-us/library/ms753347.aspx
    //1. If a binding source object has been specified, use that as the binding source. 
    //2. Else, if a RelativeSource has been specified, use that to locate the binding source. 
    //3. Else, if an ElementName has been specified, search the element tree for a match with the specified name.
    //Else use the data context

    public class List3D : Viewport3D
    {
        // these two variables are needed because we cannot access viewport children list before viewport is initialized
        protected List<ModelVisual3D> _InnerVisualModels3D;
        /// <summary>
        /// Item panels and their mirrored copies sit in separate containers. Index N in each
        /// container refers to the same item, so inserts and removes must touch both at the same
        /// position.
        /// </summary>
        protected ModelVisual3D _VisualModel3DList;
        protected ModelVisual3D _ReflectedVisualModel3DList;
        //all models are added to a parent ModelVisual3D.  transfomation (rotation offsets) are applied
        protected ModelVisual3D _ParentModel;
        //
        protected int _ViewportIndex;
        //
        protected int _PreviousSelectedIndex; //used when display selection happens
        //
        protected ItemModelVisual3D _MouseOverItem;
        // closest visual under the user's mouse cursor
        private ModelVisual3D _closestVisualHit = null;
        // closest ray hit under the user's mouse cursor
        private RayHitTestResult _prevClosestRayResult = null;
        //
        private bool _SkipAssignSelected;
        private int _AddMoreItemsCount;
        private string _ImageItemBindToProperty;
        private string _VideoItemBindToProperty;
        private ItemContentType _ContentItemType;
        private DataTemplate _ItemsTemplate;
        private DataTemplateSelector _ItemsTemplateSelector;
        private int _ViewportSize;

        #region contructor

        /// <summary>
        /// The control gets its own NameScope so that player_Unloaded can call UnregisterName on
        /// names registered inside this control.
        /// </summary>
        public List3D()
        {
            this._InnerVisualModels3D = new List<ModelVisual3D>();
            this._VisualModel3DList = new ModelVisual3D();
            this._ReflectedVisualModel3DList = new ModelVisual3D();
            this._PreviousSelectedIndex = -1;
            this._ContentItemType = ItemContentType.None;
            this._ViewportSize = 25;
            this._ViewportIndex = 0;
            this._AddMoreItemsCount = 0;
            //
            NameScope.SetNameScope(this, new NameScope());
        }

        #endregion constructor

        /// <summary>
        /// Setup runs after base.EndInit so that IsInitialized is already true and XAML-set
        /// properties such as IsReflectingModels, Lights and ItemsSource are in place. The
        /// reflection container is attached only if IsReflectingModels is true at this point.
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();
            //
            _ParentModel = new System.Windows.Media.Media3D.ModelVisual3D();
            //
            this.Children.Add(_ParentModel);
            _ParentModel.Children.Add(this._VisualModel3DList);
            if (IsReflectingModels == true)
            {
                _ParentModel.Children.Add(this._ReflectedVisualModel3DList);
            }
          
            //
            ModelVisual3D v = new ModelVisual3D();
            Model3DGroup g = new Model3DGroup();
            g.Children = Lights;
            v.Content = g;
            Children.Add(v);
            //
            LoadItemsIntoViewPort();
        }

        #region public functions

        public string ImageItemBindToProperty
        {
            get
            {
                return _ImageItemBindToProperty ;
            }
            set
            {
                _ImageItemBindToProperty = value;
            }
        }

        public string VideoItemBindToProperty
        {
            get
            {
                return _VideoItemBindToProperty ;
            }
            set
            {
                _VideoItemBindToProperty = value;
            }
        }

        public ItemContentType ItemContentType
        {
            get
            {
                return _ContentItemType;
            }
            set
            {
                this._ContentItemType = value;
            }
        }

        public int ViewSize
        {
            get
            {
                return this._ViewportSize;
            }
            set
            {
                this._ViewportSize = value;
            }
        }

        public int AddMoreItemsCount
        {
            get
            {
                return _AddMoreItemsCount;
            }
            set
            {
                this._AddMoreItemsCount = value;
            }
        }

        #endregion public functions

        #region protected functions

        protected virtual void AddRemoveModels()
        {
        }

        /// <summary>
        /// Rebuilds the viewport from the start of the default view. Example: with ViewSize 25 and
        /// a 100-item source, 25 panels are created, Count becomes 100 and _ViewportIndex is 0.
        /// </summary>
        protected virtual void LoadItemsIntoViewPort()
        {
            _VisualModel3DList.Children.Clear();
            _ReflectedVisualModel3DList.Children.Clear();
            this._InnerVisualModels3D.Clear();
            this._ViewportIndex = 0;
            //
            object firstItem = null;
            //
            if (this.ItemsSource != null)
            {
                int loopCount = 0;
                foreach (object item in CollectionViewSource.GetDefaultView(this.ItemsSource))
                {
                    // The check comes before the insert, so at most ViewSize panels exist. A
                    // ViewSize of 0 or less creates none, but firstItem stays null.
                    if (loopCount >= this.ViewSize) break;

                    if (loopCount == 0)
                    {
                        firstItem = item;
                    }
                    InsertItemToViewPort(loopCount, loopCount, item);
                    loopCount++;
                }
            }
            //
            if (CollectionViewSource.GetDefaultView(this.ItemsSource) is CollectionView view)
            {
                this.SetCount(view.Count);
            }
            //
            //assign first item to selected, and update mouse over model with view selected item - first item
            this.SelectedItem = firstItem;
            this._PreviousSelectedIndex = -1;
        }

        #endregion protected functions

        #region 3D viewport mouse events

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            //
            HitTestMouseEvent(e); //from user control
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            //
            HandleMouseMove(e.GetPosition(this)); //from user control
        }

        /// <summary>
        /// A panel whose child count is exactly one gets one highlight child added. The highlight
        /// is always kept at child index 1, which is why both this method and OnMouseLeave remove
        /// only index 1.
        /// </summary>
        protected void HandleMouseMove(Point p)
        {
            HitTestMousePoint(p);
            ModelVisual3D closestVisual3D = _closestVisualHit as ModelVisual3D;
            for (int i = 0; i < this._InnerVisualModels3D.Count; i++ )
            {
                ModelVisual3D item = this._InnerVisualModels3D[i];
                if (closestVisual3D != null && item.IsAncestorOf(closestVisual3D) == true)
                {
                    // The count check stops a second highlight from stacking on a panel that is
                    // already highlighted while the mouse moves across it.
                    if(item.Children.Count == 1 && this.MouseOverHighlightModel != null)
                    {
                        ModelVisual3D v = new ModelVisual3D();
                        // The highlight content is cloned so each panel gets its own copy instead
                        // of sharing one Model3D instance across parents.
                        v.Content = this.MouseOverHighlightModel.Content.Clone();
                        item.Children.Add( v);
                    }
                    // SetMouseOverItem is called on every move over a panel, not only when the
                    // panel under the mouse changes.
                    this.SetMouseOverItem(item as ItemModelVisual3D);
                }
                else
                {
                    if (item.Children.Count > 1)
                    {
                        item.Children.RemoveAt( 1);
                    }
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Every highlight is removed when the mouse leaves, because no more moves arrive to
            // clear them.
            for (int i = 0; i < this._InnerVisualModels3D.Count; i++)
            {
                if (this._InnerVisualModels3D[i].Children.Count > 1 )
                {
                    this._InnerVisualModels3D[i].Children.RemoveAt(1);
                }
            }
            this.SetMouseOverItem(null);
        }

        /// <summary>
        /// A click selects only when the nearest visual from the last hit test before release
        /// matches the one under the release point. A move after the press also counts as that last
        /// hit test.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            //
            // get the closest visual before the mouse up in this object
            ModelVisual3D prevClosestVisual = _closestVisualHit;
            //Select a item here
            HitTestMouseEvent(e); //from user control
            // the left mouse button was pressed up in the viewport, and there was a ModelVisual3D 
            // under the user's mouse cursor on the mouse down event. if the mouse up was also
            // on the same ModelVisual3D the item is selected...
            if (_closestVisualHit != null && prevClosestVisual == _closestVisualHit)
            {
                this.SelectItem(_closestVisualHit);
            }  
        }

        /// <summary>
        /// This function which begins hittesting for a MouseEventArgs event argument (i.e. mouse up and mouse down)
        /// </summary>
        /// <param name="e">Any event args with GetPosition method as part of event argument (ex. MouseUp, MouseDown, MouseMove, etc)</param>
        private void HitTestMouseEvent(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            //start hit testing at user mouse point within the viewport
            HitTestMousePoint(p);
        }

        /// <summary>
        /// Both fields are reset first so that a miss leaves _closestVisualHit null and does not
        /// leave a hit from an earlier test.
        /// </summary>
        private void HitTestMousePoint(Point p)
        {
         
            // clear the previous hit test
            _closestVisualHit = null;
            _prevClosestRayResult = null;

            // The callback always returns Continue, so every intersection along the ray is visited
            // and SetClosestModelHit keeps the nearest one.
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(OnHitTestResult), new PointHitTestParameters(p));
        }

        /// <summary>
        /// Callback function, evaluation of whether or not hit test returns true on a 3D object
        /// </summary>
        /// <param name="result">Returns the closest visual hit by ray on a 3D object</param>
        /// <returns>Returns a flag whether or not HitTest hit anything during its test on a 3D Visual Object</returns>
        private HitTestResultBehavior OnHitTestResult(HitTestResult result)
        {
            // did we hit 3D?
            RayHitTestResult rayResult = result as RayHitTestResult;
            if (rayResult != null)
            {
                // did we hit a ModelVisual3D?
                ModelVisual3D visualHit = (ModelVisual3D)rayResult.VisualHit;
                SetClosestModelHit(visualHit, rayResult);
            }

            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// This will update the closest ray hit to the point user clicks on a 3D model
        /// </summary>
        /// <param name="visualHit">Visual of 3D Model hit by a ray</param>
        /// <param name="rayResult">Result of hit test, closest visual</param>
        private void SetClosestModelHit(ModelVisual3D visualHit, RayHitTestResult rayResult)
        {
            // make this visual the closest hit if either it's the first visual result, or it's closer to the camera than the prev one
            bool isFirstModelResult = _prevClosestRayResult == null;
            // The comparison is strict, so when two hits are the same distance away, the one
            // reported first stays.
            if (isFirstModelResult ||
                rayResult.DistanceToRayOrigin < _prevClosestRayResult.DistanceToRayOrigin)
            {
                _closestVisualHit = visualHit;
                _prevClosestRayResult = rayResult;
            }
        }

        /// <summary>
        /// This function evaluates weather the parent model of the closest visual hit lines up with a models visual
        /// </summary>
        /// <param name="closestVisualHit">This a Child visual of the property List3D's _VisualModel3DList in ModelVisual3D type</param>
        private void SelectItem(ModelVisual3D closestVisualHit)
        {
            // Selection goes to the inner panel list entry that is an ancestor of the hit. A hit
            // on a reflection or highlight child is resolved through its ancestor panel, if it has
            // one.
            ModelVisual3D seekModel = closestVisualHit as ModelVisual3D;

            int length = this._InnerVisualModels3D.Count;
            int i = 0;
            while (i < length)
            {
                ModelVisual3D model = this._InnerVisualModels3D[i];
                if (model.IsAncestorOf(seekModel) == true)
                {
                    // Position i is within the viewport. Adding _ViewportIndex turns it into a
                    // collection index. Example: with _ViewportIndex 10 and i 3, SelectedIndex
                    // becomes 13.
                    if (i != this.ViewportSelectedIndex)
                    {
                        //This starts a chain of events: which propagates, sets Ixdalio.WPF.Windows.Controls.List.3D.SelectedItem from either the application itself or the Selected Index changed
                        this.SelectedIndex = this._ViewportIndex + i;
                    }
                    // If the selection is refused and reset to -1 (no item at that index), no
                    // ItemClicked event is raised.
                    if (this.SelectedIndex < 0)
                    {
                        break;
                    }
                    // Clicking the panel that is already selected still raises ItemClicked; it
                    // just skips the index change.
                    this.OnItemClicked();
                    break;
                }
                i++;
            }
        }

        protected virtual void OnItemClicked()
        {
            this.RaiseEvent(new RoutedEventArgs(List3D.ItemClickedEvent, this));
        }

        private void SetupModels()
        {
            this.AddRemoveModels();
            this.ArrangeModels();
        }
        protected virtual void ArrangeModels()
        {
        }

        #endregion 3D viewport mouse events

        #region DependencyProperties

        public MeshGeometry3D ItemsMesh
        {
            get { return (MeshGeometry3D)this.GetValue(List3D.MeshGeometry3DProperty); }
            set { this.SetValue(List3D.MeshGeometry3DProperty, value); }
        }

        public static readonly DependencyProperty MeshGeometry3DProperty = DependencyProperty.Register("MeshGeometry3D", typeof(MeshGeometry3D), typeof(Ixdalio.WPF.Windows.Controls.List3D), new PropertyMetadata(null));

        //Mouse Over Highlight Property
        public ModelVisual3D MouseOverHighlightModel
        {
            get { return (ModelVisual3D)this.GetValue(List3D.MouseOverHighlightModelProperty); }
            set { this.SetValue(List3D.MouseOverHighlightModelProperty, value); }
        }
        public static readonly DependencyProperty MouseOverHighlightModelProperty = DependencyProperty.Register("MouseOverHighlightModel", typeof(ModelVisual3D), typeof(Ixdalio.WPF.Windows.Controls.List3D), new PropertyMetadata(null));
        //
        public DataTemplate ItemTemplate
        {
            get { return _ItemsTemplate; }
            set
            {
                this._ItemsTemplate = value;
            }
        }
        public DataTemplateSelector ItemsTemplateSelector
        {
            get { return _ItemsTemplateSelector; }
            set
            {
                this._ItemsTemplateSelector = value;
            }
        }
        //

        //Lights
        public Model3DCollection Lights
        {
            get { return (Model3DCollection)this.GetValue(List3D.LightsProperty); }
            set { this.SetValue(List3D.LightsProperty, value); }
        }
        public static readonly DependencyProperty LightsProperty = DependencyProperty.Register("Lights", typeof(Model3DCollection), typeof(Ixdalio.WPF.Windows.Controls.List3D), new UIPropertyMetadata(null));
        //
        public double SpacingFromCenterItem
        {
            get { return (double)this.GetValue(List3D.SpacingFromCenterItemProperty); }
            set { this.SetValue(List3D.SpacingFromCenterItemProperty, value); }
        }

        public static readonly DependencyProperty SpacingFromCenterItemProperty = DependencyProperty.Register("SpacingFromCenterItem", typeof(double), typeof(Ixdalio.WPF.Windows.Controls.List3D), new FrameworkPropertyMetadata(0.2, FrameworkPropertyMetadataOptions.AffectsMeasure));


        //
        public double SpacingBetweenItems
        {
            get { return (double)this.GetValue(List3D.SpacingBetweenItemsProperty); }
            set { this.SetValue(List3D.SpacingBetweenItemsProperty, value); }
        }

        public static readonly DependencyProperty SpacingBetweenItemsProperty = DependencyProperty.Register("SpacingBetweenItems", typeof(double), typeof(Ixdalio.WPF.Windows.Controls.List3D), new FrameworkPropertyMetadata(0.2, FrameworkPropertyMetadataOptions.AffectsMeasure));


        //
        public double ItemsAngle
        {
            get { return (double)this.GetValue(List3D.ItemsAngleProperty); }
            set { this.SetValue(List3D.ItemsAngleProperty, value); }
        }

        public static readonly DependencyProperty ItemsAngleProperty = DependencyProperty.Register("ItemsAngle", typeof(double), typeof(Ixdalio.WPF.Windows.Controls.List3D), new FrameworkPropertyMetadata(70.0, FrameworkPropertyMetadataOptions.AffectsMeasure));


        //

        public int SelectedIndex
        {
            get { return (int)this.GetValue(List3D.SelectedIndexProperty); }
            set { this.SetValue(List3D.SelectedIndexProperty, value); }
        }

        /// <summary>
        /// The default is -1, meaning no selection. ViewportSelectedIndex and SetSelectedIndex
        /// treat any negative value as none.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Ixdalio.WPF.Windows.Controls.List3D), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(List3D.OnSelectedIndexChanged)));

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            List3D list3D = d as List3D;
            // The old index is recorded before the guard check, so changes made inside
            // SetSelectedItem also update _PreviousSelectedIndex.
            list3D._PreviousSelectedIndex = (int)e.OldValue; 

            // _SkipAssignSelected stops the two callbacks from calling each other. Without it,
            // SetSelectedIndex would set SelectedItem, and that would set SelectedIndex again.
            if (list3D._SkipAssignSelected == false)
            {
                LogFile.LogLine("List3D::OnSelectedIndexChanged", "Begin");
                list3D.SetSelectedIndex((int)e.NewValue);
                LogFile.LogLine("List3D::OnSelectedIndexChanged", "End");
            }
        }

        public object SelectedItem
        {
            get { return this.GetValue(List3D.SelectedItemProperty); }
            set { this.SetValue(List3D.SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem" , typeof(object), typeof(Ixdalio.WPF.Windows.Controls.List3D), new FrameworkPropertyMetadata(-1, OnSelectedItemChanged));

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            List3D list3D = d as List3D;
            if (list3D._SkipAssignSelected == false)
            {
                LogFile.LogLine("List3D::OnSelectedItemChanged", "Begin");
                list3D.SetSelectedItem(e.NewValue);
                LogFile.LogLine("List3D::OnSelectedItemChanged", "End");
            }
        }
        //
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(List3D.ItemsSourceProperty); }
            set { this.SetValue(List3D.ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(List3D), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(List3D.OnItemsSourceChanged)));

        /// <summary>
        /// A static callback hands off to the instance method so the old and new lists are both
        /// available for rewiring the CollectionChanged handler.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((List3D)d).OnItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
        }

        private void OnItemsSourceChanged(IEnumerable oldList, IEnumerable newList)
        {
            // Changes that happen before initialization are not loaded here. EndInit loads whatever
            // ItemsSource holds at that point. The change handler follows the source either way.
            if (this.IsInitialized)
            {
                // The viewport is rebuilt before SetupModels so that AddRemoveModels and
                // ArrangeModels work on the new panels.
                this.LoadItemsIntoViewPort();
                this.SetupModels();
            }
            if (newList != null)
            {
                ICollectionView newView = CollectionViewSource.GetDefaultView(newList);
                if (newView != null)
                {
                    // The handler is attached to the default view of the list, and the same
                    // view is looked up again on removal, so both steps refer to one view
                    // object.
                    newView.CollectionChanged += new NotifyCollectionChangedEventHandler(view_CollectionChanged);
                }
            }
            if (oldList != null)
            {
                ICollectionView oldView = CollectionViewSource.GetDefaultView(oldList);
                if (oldView != null)
                {
                    oldView.CollectionChanged -= new NotifyCollectionChangedEventHandler(view_CollectionChanged);
                }
            }
        }

        private void view_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Reset triggers a rebuild, and only once initialized, as for a new ItemsSource.
            // Add, Remove, Move and Replace notifications leave the panels as they are.
            if (e.Action == NotifyCollectionChangedAction.Reset && this.IsInitialized)
            {
                this.LoadItemsIntoViewPort();
                this.SetupModels();
            }
        }
        //
        private static readonly DependencyPropertyKey CountPropertyKey = DependencyProperty.RegisterReadOnly("Count", typeof(int), typeof(Ixdalio.WPF.Windows.Controls.List3D), new UIPropertyMetadata(-1));

        /// <summary>
        /// Count is read-only to callers and can only be set through this key.
        /// </summary>
        private void SetCount(int count)
        {
            this.SetValue(CountPropertyKey, count);
        }
        //
        public int Count
        {
            get
            {
                return (int)this.GetValue(List3D.CountPropertyKey.DependencyProperty);
            }
        }

        internal static readonly DependencyPropertyKey MouseOverItemPropertyKey = DependencyProperty.RegisterReadOnly("MouseOverItem", typeof(object), typeof(Ixdalio.WPF.Windows.Controls.List3D), new PropertyMetadata());
 
        //NOTE: we need to create a read only dependancy property for this... cant use regular due to binding in user control causes exception!
        public object MouseOverItem
        {
            get { return this.GetValue(List3D.MouseOverItemPropertyKey.DependencyProperty); }
        }
        //
        protected virtual void SetMouseOverItem(ItemModelVisual3D item)
        {
            //sub classes can set these
        }
        
        //boolean determines if to add a reflection below each items
        public bool IsReflectingModels
        {
            get { return (bool)this.GetValue(List3D.IsReflectingModelsProperty); }
            set { this.SetValue(List3D.IsReflectingModelsProperty, value); }
        }

        public static readonly DependencyProperty IsReflectingModelsProperty = DependencyProperty.Register("IsReflectingModels", typeof(bool), typeof(Ixdalio.WPF.Windows.Controls.List3D), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(List3D.OnIsReflectingModelsChanged)));
  
        private static void OnIsReflectingModelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion DependencyProperties

        #region RoutedEvents

        public static readonly RoutedEvent ItemClickedEvent = EventManager.RegisterRoutedEvent("ItemClickedEvent", RoutingStrategy.Bubble, typeof(ItemClickedEventHandler), typeof(Ixdalio.WPF.Windows.Controls.List3D));

        public event ItemClickedEventHandler ItemClicked
        {
            add
            {
                base.AddHandler(List3D.ItemClickedEvent, value);
            }
            remove
            {
                base.RemoveHandler(List3D.ItemClickedEvent, value);
            }
        }

        #endregion RoutedEvents

        #region modal creation

        /// <summary>
        /// This function creates a brush source to an image using either a visibrush or image brush
        /// </summary>
        /// <param name="item">The parent item you attach to, usually the _VisualModel3DList or the _ReflectedVisualModel3DList</param>
        /// <param name="indexOfItem">The current item's index value, in relation to the items above it</param>
        /// <returns>returns a brush to use for a 3D model's content</returns>
        protected virtual System.Windows.Media.Brush CreateItemBrush(Object item, int indexOfItem)
        {
            // A panel's brush depends on ItemContentType. BitmapSource binds the ImageSource one
            // way to ImageItemBindToProperty on the item. ContentTemplate renders the item through
            // a ContentPresenter. Any other type returns null.
            System.Windows.Media.Brush itemBrush = null; ;
            
            switch( this.ItemContentType)
            {
                case ItemContentType.BitmapSource:
                    Binding binding = new Binding(this.ImageItemBindToProperty);
                    binding.Source = item;
                    binding.Mode = BindingMode.OneWay;
                    System.Windows.Media.ImageBrush imageBrush = new System.Windows.Media.ImageBrush();
                    // UniformToFill fills the panel and crops any overflow. LowQuality scaling
                    // keeps rendering cheap for many textured panels.
                    imageBrush.Stretch = Stretch.UniformToFill;
                    System.Windows.Media.RenderOptions.SetBitmapScalingMode(imageBrush, BitmapScalingMode.LowQuality);
                    BindingOperations.SetBinding(imageBrush, ImageBrush.ImageSourceProperty, binding);
                    itemBrush = imageBrush;
                    break;
                case ItemContentType.ContentTemplate:
                    //
                    ContentPresenter wrapper = new ContentPresenter();
                    wrapper.Content = item;
                    wrapper.ContentTemplate = this.ItemTemplate;
                    wrapper.ContentTemplateSelector = this.ItemsTemplateSelector;

                    VisualBrush visualBrush = new VisualBrush(wrapper);
                    visualBrush.Stretch = Stretch.UniformToFill;
                    System.Windows.Media.RenderOptions.SetBitmapScalingMode(visualBrush, BitmapScalingMode.LowQuality);
                    itemBrush = visualBrush;
                    break;
                default:
                    break;
            }
            //
            return itemBrush;
        }

        /// <summary>
        /// This removes the element's name from the NameScope created in the constructor. The
        /// element must have a non-empty registered name, or UnregisterName throws.
        /// </summary>
        private void player_Unloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            this.UnregisterName(element.Name);
        }


        /// <summary>
        /// Creates a base model with a brush attached
        /// </summary>
        /// <param name="indexToAdd">The index to know where to add, this is used along with viewport index: i.e. item.count - viewport index</param>
        /// <param name="indexOfItem">The current item's index value, in relation to the items above it</param>
        /// <param name="item">The item in the viewport</param>
        /// <param name="itemBrush">The source to the item in the viewport, can be image or visual brush</param>
        /// <returns>a base model to use to attach to a 3D visual</returns>
        protected virtual ItemModelVisual3D CreateModel(int indexToAdd, int indexOfItem, Object item, Brush itemBrush)
        {
            ItemModelVisual3D visual3DItem = new ItemModelVisual3D();
            //
            visual3DItem.Data = item;
            DiffuseMaterial material = new DiffuseMaterial(itemBrush);
            // Every panel uses the same ItemsMesh instance. Only the material differs per item.
            GeometryModel3D geometry = new GeometryModel3D(this.ItemsMesh, material); // mixed with layout (3d rendering at some perspective)
            visual3DItem.Content = geometry;

            return visual3DItem;
        }

        protected virtual ModelVisual3D AddReflectionModel(int indexToAdd, int indexOfItem, System.Windows.Media.Brush itemBrush)
        {
            ModelVisual3D visual3DReflection = null;

            //reflection
            Brush reflectedBrush = itemBrush.Clone();
            reflectedBrush.Opacity = 0.2;
            DiffuseMaterial reflectedMaterial = new DiffuseMaterial(reflectedBrush);
            visual3DReflection = new ModelVisual3D();
            GeometryModel3D reflectedGeometry = new GeometryModel3D(this.ItemsMesh, reflectedMaterial); //mixed with layout (3d rendering at some perspective)
            visual3DReflection.Content = reflectedGeometry;
            // The reflection is inserted at the same index as its item, which keeps the reflection
            // container parallel to _VisualModel3DList.
            this._ReflectedVisualModel3DList.Children.Insert(indexToAdd, visual3DReflection);
            return visual3DReflection;
        }

        ///<summary
        ///Requirements: must specifiy either  ImageItemBindToProperty or VideoItemBindToProperty
        /// </summary>
        protected virtual ItemModelVisual3D InsertItemToViewPort(int indexToAdd, int indexOfItem, Object item)
        {
            // Returns null, so no panel is created, when ItemContentType is None or when neither
            // bind property is set. A ContentTemplate source still needs one of the two names.
            if (((string.IsNullOrEmpty(ImageItemBindToProperty) == true)
                && (string.IsNullOrEmpty(VideoItemBindToProperty) == true))
                || (this.ItemContentType == ItemContentType.None))
            {
                return null;
            }

            System.Windows.Media.Brush itemBrush;
            if (ItemContentType == ItemContentType.ContentTemplate)
            {//NOTE: if this.ItemTemplate is the root control with bindings, binding in header or control templates will not work!
                // For templates, the item is wrapped in ItemModelData, so template bindings see
                // the item through its Data property.
                ItemModelData data = new ItemModelData();
                data.Data = item;
                itemBrush = this.CreateItemBrush(data, indexOfItem);
            }
            else
            {
                itemBrush = this.CreateItemBrush(item, indexOfItem);
            }

            ItemModelVisual3D visual3DItem = this.CreateModel(indexToAdd, indexOfItem, item, itemBrush);
            if (visual3DItem != null)
            {
                // The same index goes into both lists, which keeps _InnerVisualModels3D aligned
                // with _VisualModel3DList for hit lookup and removal.
                _InnerVisualModels3D.Insert(indexToAdd, visual3DItem);
                this._VisualModel3DList.Children.Insert(indexToAdd, visual3DItem);
                //
                if(this.IsReflectingModels == true)
                {
                    ModelVisual3D visual3DReflection = this.AddReflectionModel(indexToAdd, indexOfItem, itemBrush);
                    visual3DItem._ReflectedModel = visual3DReflection;
                }

            }
            return visual3DItem;
        }

        /// <summary>
        /// Removal mirrors InsertItemToViewPort at one index in each list. The reflection is
        /// removed only when IsReflectingModels is true at the time of removal.
        /// </summary>
        protected virtual void RemoveItemFromViewPort(int index)
        {
            _VisualModel3DList.Children.RemoveAt(index);
            _InnerVisualModels3D.RemoveAt(index);
            if (IsReflectingModels == true)
            {
                _ReflectedVisualModel3DList.Children.RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns null unless the model is a GeometryModel3D with a DiffuseMaterial whose
        /// VisualBrush wraps a ContentPresenter. Only ContentTemplate panels meet that.
        /// </summary>
        protected ContentPresenter GetContentPresenterFromModel(System.Windows.Media.Media3D.ModelVisual3D model)
        {
            //
            ContentPresenter presenter = null;
            //
            GeometryModel3D geometry = model.Content as GeometryModel3D;
            if (geometry != null)
            {
                DiffuseMaterial material = geometry.Material as DiffuseMaterial;
                if (material != null)
                {
                    VisualBrush brush = material.Brush as VisualBrush;
                    if (brush != null)
                    {
                        presenter = brush.Visual as ContentPresenter;
                    }
                }
            }
            //
            return presenter;
        }

        #endregion modal creation

        #region selection

        /// <summary>
        /// This function sets the selecteditem directly from the index pass. Then calls function to update models if not null
        /// </summary>
        /// <param name="newIndex">the new index value</param>
        private void SetSelectedIndex(int newIndex)
        {
            // The flag is held for the whole method so that the SelectedItem and SelectedIndex
            // changes made here do not start the opposite callback.
            this._SkipAssignSelected = true;

            if (newIndex < 0)
            {
                SelectedItem = null;
            }
            else
            {
                object item = GetItemFromIndex(newIndex);
                if(item == null)
                {
                    // A null result, such as a null element at that index or an index past the
                    // last item, clears both values, and SetupModels is not called.
                    SelectedIndex = -1;
                    SelectedItem = null;
                }
                else
                {
                    // SetupModels runs only after initialization, because before EndInit there are
                    // no panels to arrange.
                    SelectedItem = item;

                    if (this.IsInitialized)
                    {
                        SetupModels();
                    }
                }
            }
            this._SkipAssignSelected = false;
        }

        /// <summary>
        /// This function retrieves the index from a supplied object (viewmodel item) from the current items source list.
        /// </summary>
        /// <param name="item">An object data type, usually an item supplied from viewmodel for a collection class</param>
        /// <returns>The index from an item in the itemsource list</returns>
        private int GetIndexFromItem(object item )
        {
            int indexValue = -1;

            // A CollectionView source is searched in its own view order. A plain IList is searched
            // in list order, which may differ from the default view used for loading.
            if(this.ItemsSource is CollectionView view)
            {               
                indexValue = view.IndexOf(item);
            }
            else if (this.ItemsSource is IList list)
            {
                indexValue = list.IndexOf(item);
            }
            //Should not show up , but just in case
            else if (CollectionViewSource.GetDefaultView(this.ItemsSource) is CollectionView collectionView)
            {
                indexValue = collectionView.IndexOf(item);
            }

            return indexValue;
        }


        /// <summary>
        /// This function retrieves the object (viewmodel item) from the current items source list.
        /// </summary>
        /// <param name="index">A integer data type of an item to retrieve from the itemsource list</param>
        /// <returns>An object (viewmodel item) type from the current items source list, or null past its last item</returns>
        private object GetItemFromIndex(int index)
        {
            object item = null;

            if (this.ItemsSource is CollectionView)
            {
                CollectionView view = this.ItemsSource as CollectionView;
                if (index < view.Count)
                {
                    item = view.GetItemAt(index);
                }
            }
            else if (this.ItemsSource is IList)
            {
                IList list = this.ItemsSource as IList;
                if (index < list.Count)
                {
                    item = list[index];
                }
            }
            //Should not show up , but just in case
            else if (CollectionViewSource.GetDefaultView(this.ItemsSource) is CollectionView collectionView && index < collectionView.Count)
            {
                item = collectionView.GetItemAt(index);
            }

            return item;
        }

        /// <summary>
        /// This function sets the selecteditem from the object (viewmodel item) passed
        /// Then calls function to update models if not null
        /// </summary>
        /// <param name="item">the new object data type, usually a viewmodel type</param>
        private void SetSelectedItem(Object item)
        {
            this._SkipAssignSelected = true;

            if (item == null)
            {
                SelectedIndex = -1;
            }
            else
            {
                int newIndex = GetIndexFromItem(item);
                // An item that is not found leaves SelectedIndex unchanged.
                if (newIndex > -1)
                {
                    SelectedIndex = newIndex;

                    if (this.IsInitialized)
                    {
                        SetupModels();
                    }
                }
            }
            this._SkipAssignSelected = false;
        }
       
        #endregion selection

        /// <summary>
        /// Converts SelectedIndex to a viewport position. Values 0 and -1 are returned as they are.
        /// Example: SelectedIndex 13 with _ViewportIndex 10 gives 3.
        /// </summary>
        protected int ViewportSelectedIndex
        {
            get
            {
                if ((this.SelectedIndex == 0) || (this.SelectedIndex == -1))
                {
                    return this.SelectedIndex;
                }
                else
                {
                    return (this.SelectedIndex - this._ViewportIndex);
                }
            }
        }
    }
}
