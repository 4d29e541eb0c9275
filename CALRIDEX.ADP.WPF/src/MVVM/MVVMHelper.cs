using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;

namespace CALRIDEX.PRIRORIO.WPF.MVVM
{
    /// <summary>
    /// 视图帮助类: finds a view by its class name (WindowOption.ID), makes its view model (the
    /// view's name with "View" replaced by "ViewModel", or with "ViewModel" added when the name has
    /// no "View"), joins the two and shows the window.
    /// Views and view models are looked up among the types of the entry assembly, then of every
    /// loaded assembly that references this one.
    /// </summary>
    public static class MVVMHelper
    {
        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Opens the view the option names. A window is shown as it is, a user control inside a
        /// host window. A modal window blocks until it is closed and then leaves the view model's
        /// Result in option.WindowResult.
        /// </summary>
        public static void ShowWindow(WindowOption option)
        {
            IView view = CreateView(option);
            if (view == null)
            {
                throw new InvalidOperationException("找不到视图：" + option.ID);
            }

            Window window = view as Window;
            if (window == null)
            {
                window = CreateHostWindow((FrameworkElement)view);
            }
            InitView(view, option, window);
            if (option.ParentWindow != null && option.ParentWindow != window && PresentationSource.FromVisual(option.ParentWindow) != null)
            {
                window.Owner = option.ParentWindow;
            }

            ShowWindow(window, option.IsModalWindow);
            if (option.IsModalWindow)
            {
                option.WindowResult = view.ViewModel == null ? null : view.ViewModel.Result;
            }
        }

        /// <summary>
        /// Shows a window made before (by GetView), centred on its owner (or on the screen) unless
        /// the view chose a place itself; a modal one blocks until it is closed.
        /// </summary>
        public static void ShowWindow(Window window, bool isModal)
        {
            if (window.WindowStartupLocation == WindowStartupLocation.Manual)
            {
                window.WindowStartupLocation = window.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }
            if (isModal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        /// <summary>
        /// Makes the view the option names, joined to its view model (ParamsData set, Init run),
        /// without showing it. Null when no view has that name.
        /// </summary>
        public static IView GetView(WindowOption option)
        {
            IView view = CreateView(option);
            if (view != null)
            {
                InitView(view, option, view as Window);
            }
            return view;
        }

        /// <summary>
        /// The view model's class name for a view's class name.
        /// </summary>
        internal static string GetViewModelName(string viewName)
        {
            int index = viewName.LastIndexOf("View", StringComparison.Ordinal);
            if (index < 0)
            {
                return viewName + "ViewModel";
            }
            return viewName.Substring(0, index) + "ViewModel" + viewName.Substring(index + "View".Length);
        }

        /// <summary>
        /// Makes the view model, sets its ParamsData and passes it to the view's constructor.
        /// A view whose view model is not found, or whose constructor does not take it, is made
        /// with its parameterless constructor.
        /// </summary>
        private static IView CreateView(WindowOption option)
        {
            if (option == null || string.IsNullOrEmpty(option.ID))
            {
                return null;
            }
            Type viewType = FindType(option.ID, typeof(IView));
            if (viewType == null)
            {
                return null;
            }

            Type viewModelType = FindType(GetViewModelName(option.ID), typeof(ViewModelBase));
            ConstructorInfo constructor = viewModelType == null ? null : viewType.GetConstructor(new Type[] { viewModelType });
            if (constructor == null)
            {
                return (IView)Activator.CreateInstance(viewType);
            }

            ViewModelBase viewModel = (ViewModelBase)Activator.CreateInstance(viewModelType);
            viewModel.ParamsData = option.Content;
            return (IView)constructor.Invoke(new object[] { viewModel });
        }

        /// <summary>
        /// Runs the view model's Init, then has the view read every property again (the view bound
        /// them before Init), and gives the window its caption: the option's Title, else the view
        /// model's.
        /// </summary>
        private static void InitView(IView view, WindowOption option, Window window)
        {
            ViewModelBase viewModel = view.ViewModel;
            if (viewModel != null)
            {
                if (viewModel.Window == null)
                {
                    viewModel.Window = window;
                }
                viewModel.Init();
                viewModel.RaiseAllPropertiesChanged();
            }
            if (window != null)
            {
                if (!string.IsNullOrEmpty(option.Title))
                {
                    window.Title = option.Title;
                }
                else if (viewModel != null && !string.IsNullOrEmpty(viewModel.Title))
                {
                    window.Title = viewModel.Title;
                }
            }
        }

        /// <summary>
        /// A window for a user control: the control sits in a ContentControl that is the window's
        /// content, so the control's parent and grandparent are both ContentControls. Closing the
        /// window asks the control's view model first.
        /// </summary>
        private static Window CreateHostWindow(FrameworkElement view)
        {
            MVVMWindow host = new MVVMWindow();
            host.Content = new ContentControl { Content = view };
            if (double.IsNaN(view.Width) || double.IsNaN(view.Height))
            {
                host.Width = 1000;
                host.Height = 700;
            }
            else
            {
                host.SizeToContent = SizeToContent.WidthAndHeight;
            }

            ViewModelBase viewModel = ((IView)view).ViewModel;
            if (viewModel != null)
            {
                host.Closing += (sender, e) => viewModel.OnClosing(e);
            }
            return host;
        }

        /// <summary>
        /// The non-abstract type with that simple name that derives from (or implements) baseType.
        /// </summary>
        private static Type FindType(string name, Type baseType)
        {
            string key = baseType.FullName + "|" + name;
            lock (typeCache)
            {
                Type found;
                if (typeCache.TryGetValue(key, out found))
                {
                    return found;
                }
                found = GetSearchAssemblies()
                    .SelectMany(GetTypes)
                    .FirstOrDefault(t => t.Name == name && !t.IsAbstract && baseType.IsAssignableFrom(t));
                if (found != null)
                {
                    typeCache[key] = found;
                }
                return found;
            }
        }

        private static IEnumerable<Assembly> GetSearchAssemblies()
        {
            Assembly self = typeof(MVVMHelper).Assembly;
            string selfName = self.GetName().Name;
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                yield return entry;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != entry && !assembly.IsDynamic
                    && assembly.GetReferencedAssemblies().Any(a => a.Name == selfName))
                {
                    yield return assembly;
                }
            }
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
