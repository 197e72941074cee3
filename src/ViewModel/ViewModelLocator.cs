/*
 * Registers the application's view models, models and session service in the MVVM Light default
 * SimpleIoc container and exposes each one as a property for binding. The constructor must run
 * before any property is read, because it points ServiceLocator at the container. Each property
 * then asks the container, which hands back one shared instance per type. Cleanup removes the same
 * registrations, and after that the types must be registered again before they can be resolved.
 */
using CommonServiceLocator;
using DiffAmpCalc.Models;
using DiffAmpCalc.Services;
using GalaSoft.MvvmLight.Ioc;

namespace DiffAmpCalc.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Every property resolves through ServiceLocator.Current, so this provider must be set
            // before any of them is read.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<CanvasViewModel>();
            SimpleIoc.Default.Register<BoundaryViewModel>();
            SimpleIoc.Default.Register<PowerViewModel>();
            SimpleIoc.Default.Register<NoiseViewModel>();
            SimpleIoc.Default.Register<AnalysisViewModel>();
            SimpleIoc.Default.Register<FilterViewModel>();
            SimpleIoc.Default.Register<PieViewModel>();
            SimpleIoc.Default.Register<PartsViewModel>();
            SimpleIoc.Default.Register<GraphViewModel>();
            SimpleIoc.Default.Register<Physics>();
            SimpleIoc.Default.Register<PartsList>();
            // Session is registered and removed here but has no property on this class.
            SimpleIoc.Default.Register<Session>();
            // Anything resolved from the container whose constructor asks for ISessionService
            // receives a SessionService.
            SimpleIoc.Default.Register<ISessionService, SessionService>();
        }
               
        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();
        public CanvasViewModel Canvas => ServiceLocator.Current.GetInstance<CanvasViewModel>();
        public BoundaryViewModel Boundary => ServiceLocator.Current.GetInstance<BoundaryViewModel>();
        public PowerViewModel Power => ServiceLocator.Current.GetInstance<PowerViewModel>();
        public NoiseViewModel Noise => ServiceLocator.Current.GetInstance<NoiseViewModel>();
        public AnalysisViewModel Analysis => ServiceLocator.Current.GetInstance<AnalysisViewModel>();
        public FilterViewModel Filter => ServiceLocator.Current.GetInstance<FilterViewModel>();
        public PieViewModel Pie => ServiceLocator.Current.GetInstance<PieViewModel>();
        public PartsViewModel Parts => ServiceLocator.Current.GetInstance<PartsViewModel>();
        public GraphViewModel Graph => ServiceLocator.Current.GetInstance<GraphViewModel>();
        public Physics Physics => ServiceLocator.Current.GetInstance<Physics>();
        public PartsList PartsList => ServiceLocator.Current.GetInstance<PartsList>();
        public ISessionService SessionService => ServiceLocator.Current.GetInstance<ISessionService>();

        /// <summary>
        /// Static, so it can run without a locator instance. It unregisters the same fourteen
        /// registrations the constructor made.
        /// </summary>
        public static void Cleanup()
        {
            SimpleIoc.Default.Unregister<MainViewModel>();
            SimpleIoc.Default.Unregister<CanvasViewModel>();
            SimpleIoc.Default.Unregister<BoundaryViewModel>();
            SimpleIoc.Default.Unregister<PowerViewModel>();
            SimpleIoc.Default.Unregister<NoiseViewModel>();
            SimpleIoc.Default.Unregister<AnalysisViewModel>();
            SimpleIoc.Default.Unregister<FilterViewModel>();
            SimpleIoc.Default.Unregister<PieViewModel>();
            SimpleIoc.Default.Unregister<PartsViewModel>();
            SimpleIoc.Default.Unregister<GraphViewModel>();
            SimpleIoc.Default.Unregister<PartsList>();
            SimpleIoc.Default.Unregister<Physics>();
            SimpleIoc.Default.Unregister<Session>();
            SimpleIoc.Default.Unregister<ISessionService>();
        }
    }
}
