using System;
using System.Linq;
using DiffAmpCalc.Models;
using DiffAmpCalc.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

// The locator's container and the messenger are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiffAmpCalc.Tests
{
    /// <summary>
    /// Each test starts from a fresh locator, as App.xaml creates it. CanvasViewModel needs WPF,
    /// so Design() gives Physics the values the canvas view model's constructor types in.
    /// </summary>
    public abstract class LocatorTest : IDisposable
    {
        protected readonly ViewModelLocator Locator;

        protected LocatorTest()
        {
            ViewModelLocator.Cleanup();
            Messenger.Reset();
            Locator = new ViewModelLocator();
        }

        public void Dispose()
        {
            ViewModelLocator.Cleanup();
            Messenger.Reset();
        }

        protected Physics Design(string partId)
        {
            var physics = Locator.Physics;
            physics.OutputVOCM = 0;
            physics.OutputVCC = 5;
            physics.OutputVEE = -5;
            physics.PositiveVSPP = 5;
            physics.PositiveVSDC = 2.5;
            physics.NegativeVSPP = 5;
            physics.NegativeVSDC = 2.5;
            physics.PositiveSourceRes = 50;
            physics.NegativeSourceRes = 50;
            physics.MidRG = 348;
            physics.OutputRF = 348;
            physics.TargetGain = 1;
            physics.OutputVRef = 1;
            physics.OutputVRefRLN = 25;
            physics.OutputVRefRLP = 25;
            physics.OutputRDiff = 30;
            physics.OutputGroundRLP = 25;
            physics.OutputGroundRLN = 25;
            physics.InputNoise = 0;
            Select(partId);
            return physics;
        }

        protected PartItem Select(string partId)
        {
            var part = Locator.PartsList.PartsItemList.Single(p => p.PartId == partId);
            Locator.Physics.SelectedPart = part;
            return part;
        }
    }
}
