/*
 * Backs a debug menu whose commands jump straight to single screens through Prism navigation. Most
 * commands replace the stack with an absolute path under the master and navigation pages. The
 * photo pick command instead pushes the picker with a generated list of ids. When that screen
 * navigates back, OnNavigatedTo shows the ids it returned in an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Prism.Navigation;
using Prism.Services;
using Prism.Commands;

namespace BraneNix.MobileApp.ViewModels
{
    public class DebugMenuViewModel : ViewModelBase
    { 
        public DebugMenuViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService) 
            : base(navigationService) 
        {
            Nav = navigationService;
            Dialog = dialogService;
        }

        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;

        private DelegateCommand _MenuDiaryPreview;
        /// <summary>
        /// Each command is built on first access and cached in its backing field, so bindings keep
        /// the same instance.
        /// </summary>
        public DelegateCommand MenuDiaryPreview =>
            _MenuDiaryPreview ?? (_MenuDiaryPreview = new DelegateCommand(async () =>
            {
                // The leading slash makes this an absolute URI, which replaces the whole
                // navigation stack instead of pushing onto it.
                await Nav.NavigateAsync("/Master/NavigationPage/DiaryPreview");
            }));

        private DelegateCommand _MenuDiaryEdit;
        public DelegateCommand MenuDiaryEdit =>
            _MenuDiaryEdit ?? (_MenuDiaryEdit = new DelegateCommand(async () =>
            {
                await Nav.NavigateAsync("/Master/NavigationPage/DiaryEdit");
            }));

        private DelegateCommand _MenuDiaryMap;
        public DelegateCommand MenuDiaryMap =>
            _MenuDiaryMap ?? (_MenuDiaryMap = new DelegateCommand(async () =>
            {
                await Nav.NavigateAsync("/Master/NavigationPage/DiaryMap");
            }));

        private DelegateCommand _MenuDiaryPick;
        public DelegateCommand MenuDiaryPick =>
            _MenuDiaryPick ?? (_MenuDiaryPick = new DelegateCommand(async () =>
            {
                await Nav.NavigateAsync("/Master/NavigationPage/DiaryPick");
            }));

        private DelegateCommand _MenuPhotoPick;
        public DelegateCommand MenuPhotoPick =>
            _MenuPhotoPick ?? (_MenuPhotoPick = new DelegateCommand(async () =>
            {
                // Builds 100 fresh random ids to pass in as the already selected list.
                var previousValueIdList = new List<Guid>();
                for (int i = 0; i < 100; i++)
                {
                    previousValueIdList.Add(Guid.NewGuid());
                }

                var param = new PhotoPickViewModel.Param
                {
                    SelectedPhotoIdList = previousValueIdList,
                };
                var navParam = new NavigationParameters();
                navParam.Add(PhotoPickViewModel.InParamName, param);
                // A relative name with no slash, so the picker is pushed on top of this page and
                // can come back here.
                await Nav.NavigateAsync("PhotoPick", navParam);
            }));

        private DelegateCommand _MenuTrapPreview;
        public DelegateCommand MenuTrapPreview =>
            _MenuTrapPreview ?? (_MenuTrapPreview = new DelegateCommand(async () =>
            {
                await Nav.NavigateAsync("/Master/NavigationPage/TrapPreview");
            }));

        private DelegateCommand _MenuTrapEdit;
        public DelegateCommand MenuTrapEdit =>
            _MenuTrapEdit ?? (_MenuTrapEdit = new DelegateCommand(async () =>
            {
                await Nav.NavigateAsync("/Master/NavigationPage/TrapEdit");
            }));


        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only back navigation carrying the picker's result key is handled; any other arrival
            // goes straight to the base implementation.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                if (parameters.ContainsKey(PhotoPickViewModel.PhotoPickGoBackParam))
                {
                    // The cast assumes the picker stored a Param under this key; any other type
                    // throws here.
                    var result = (PhotoPickViewModel.Param)parameters[PhotoPickViewModel.PhotoPickGoBackParam];
                    var selectedPhotoList = result.SelectedPhotoIdList.ToList();

                    // Each returned id goes on its own line; an empty list gives an empty alert
                    // body.
                    var resultText = string.Join("\n", result.SelectedPhotoIdList);
                    await Dialog.DisplayAlertAsync("PhotoPick Result", resultText, "閉じる");
                }

            }
            base.OnNavigatedTo(parameters);
        }
    }
}
