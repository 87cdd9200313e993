/*
 * Drives a Prism page where the user picks photos from their own library. It starts from a list of
 * photo ids that are already chosen and returns the edited list to the previous page. On a new
 * navigation, OnNavigatedTo copies the incoming ids, and showSearchDropdown builds one search span
 * per month and selects one. That selection raises PropertyChanged, which calls showGallery to
 * rebuild the tiles for that month, with the original photos placed first. TapCommand toggles
 * tiles and keeps SelectedPhotoIdList in step, and Select sends the list back through GoBackAsync,
 * while the volatile IsExec flag makes the commands and the span handler ignore input while one
 * action runs or once the page is being left.
 */
using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Loading is done in OnNavigatedTo only for NavigationMode.New, so a page that is returned to
    /// keeps its lists, spans and gallery.
    /// </summary>
    public class PhotoPickViewModel : ViewModelBase , IInitialize
    {
        /// <summary>
        /// Kept from the constructor: Nav sends the result back and Dialog shows the alert for a
        /// locked tile.
        /// </summary>
        INavigationService Nav;
        IPageDialogService Dialog;
        Acr.UserDialogs.IUserDialogs AcrDialog;

        AiForms.Dialogs.Abstractions.IDialog AiDialog;

        /// <summary>
        /// Select sets this flag and never clears it, so a second press of the decision button
        /// cannot navigate twice. TapCommand clears it when it finishes, and OnNavigatedFrom sets
        /// it on back navigation.
        /// </summary>
        volatile bool IsExec = false;//false＝decisionbutton作動してOKモード。　true=decisionbutton停止モード

        /// <summary>
        /// Key under which the caller must pass a Param; OnNavigatedTo throws ArgumentNullException
        /// if the key is missing.
        /// </summary>
        public static readonly string InParamName = "PhotoPickInParam";
        /// <summary>
        /// Key under which Select returns a Param to the previous page.
        /// </summary>
        public static readonly string PhotoPickGoBackParam = "PhotoPickOutParam";
        /// <summary>
        /// Carries photo ids in both directions: the caller's current choice in, and the edited
        /// choice out.
        /// </summary>
        public class Param
        {
            public IEnumerable<Guid> SelectedPhotoIdList { get; set; }

        }
        private SetTrapGalleryModel _DiarySetTrapGalleryData;

        public SetTrapGalleryModel DiarySetTrapGalleryData
        {
            get => _DiarySetTrapGalleryData;
            set => SetProperty(ref _DiarySetTrapGalleryData, value);
        }

        /// <summary>
        /// OriginalPhotoIdList holds the ids passed in, and taps do not change it; these photos are
        /// put at the top of every month's gallery.
        /// </summary>
        public List<Guid> OriginalPhotoIdList { get; set; }
        /// <summary>
        /// The working selection. It lives in the view model rather than in the tiles, so choices
        /// survive month switches and gallery rebuilds.
        /// </summary>
        public List<Guid> SelectedPhotoIdList { get; set; }

        public ObservableCollection<SearchSpan> _SearchSpanList;
        /// <summary>
        /// Created on first read, so a binding that reads it before showSearchDropdown replaces it
        /// gets an empty collection rather than null.
        /// </summary>
        public ObservableCollection<SearchSpan> SearchSpanList
        {
            get => _SearchSpanList ?? (_SearchSpanList = new ObservableCollection<SearchSpan>());
            set { SetProperty(ref _SearchSpanList, value); }
        }

        /// <summary>
        /// One month in the picker dropdown. TimeSpanEnd is day 1 of the following month, and Title
        /// has the yyyy年MM月 shape that showSearchDropdown matches against.
        /// </summary>
        public class SearchSpan : BindableBase
        {
            
            private string _Title;
            public string Title
            {
                get => _Title;
                set => SetProperty(ref _Title, value);
            }

            
            private DateTime _TimeSpanStart;
            public DateTime TimeSpanStart
            {
                get => _TimeSpanStart;
                set => SetProperty(ref _TimeSpanStart, value);
            }

            
            private DateTime _TimeSpanEnd;
            public DateTime TimeSpanEnd
            {
                get => _TimeSpanEnd;
                set => SetProperty(ref _TimeSpanEnd, value);
            }
        }

        private SearchSpan _SelectedSearchSpan;
        /// <summary>
        /// Setting this raises PropertyChanged, and the handler added in OnNavigatedTo turns that
        /// into a showGallery call for the new span unless IsExec is set.
        /// </summary>
        public SearchSpan SelectedSearchSpan
        {
            get => _SelectedSearchSpan;
            set => SetProperty(ref _SelectedSearchSpan, value);
        }

        private ObservableCollection<PhotoItemModel> _GallerySource;
        public ObservableCollection<PhotoItemModel> GallerySource
        {
            get => _GallerySource;
            set => SetProperty(ref _GallerySource, value);
        }

        /// <summary>
        /// Pairs a title with a collection of PhotoPickGallery photo models that is created on
        /// first read.
        /// </summary>
        public class GallerySourceModel : BindableBase
        {
            private string _Title;
            public string Title
            {

                get => _Title;
                set => SetProperty(ref _Title, value);
            }

            private ObservableCollection<BraneNix.MobileApp.Control.PhotoPickGallery.PhotoModel> _PhotoIdList;
            public ObservableCollection<BraneNix.MobileApp.Control.PhotoPickGallery.PhotoModel> PhotoIdList
            {
                get => _PhotoIdList ?? (_PhotoIdList = new ObservableCollection<BraneNix.MobileApp.Control.PhotoPickGallery.PhotoModel>());
                set { SetProperty(ref _PhotoIdList, value); }
            }
        }

        /// <summary>
        /// One gallery tile. Checked mirrors membership in SelectedPhotoIdList, and isLock makes
        /// TapCommand refuse to toggle the tile.
        /// </summary>
        public class PhotoItemModel : BindableBase
        {
            private Guid _PhotoId;
            public Guid PhotoId
            {
                get => _PhotoId;
                set => SetProperty(ref _PhotoId, value);
            }

            private bool _Checked;
            public bool Checked
            {
                get => _Checked;
                set => SetProperty(ref _Checked, value);
            }

            private string _ImagePath;
            public string ImagePath
            {
                get => _ImagePath;
                set => SetProperty(ref _ImagePath, value);
            }
            private Guid _UserId;
            public Guid UserId
            {
                get => _UserId;
                set => SetProperty(ref _UserId, value);
            }

            private DateTime _PhotoDate;
            public DateTime PhotoDate
            {
                get => _PhotoDate;
                set => SetProperty(ref _PhotoDate, value);
            }

            /// <summary>
            /// Built anew on each read from UserId and PhotoId, always for PhotoSize.S.
            /// </summary>
            public ComplexPhotoId ComplexPhotoId
            {
                get => new ComplexPhotoId(UserId, PhotoId, PhotoSize.S);
            }

            private bool _isLock;

            public bool isLock
            {
                get => _isLock;
                set => SetProperty(ref _isLock, value);
            }
        }


        private DelegateCommand _Select;
        /// <summary>
        /// Returns SelectedPhotoIdList to the previous page under PhotoPickGoBackParam. It also
        /// hands DiarySetTrapGalleryData back under the same key it arrived with, so the caller
        /// gets that value again.
        /// </summary>
        public DelegateCommand Select =>
            _Select ?? (_Select = new DelegateCommand(async () =>
            {
                if (IsExec ==true)
                {
                    return;
                }
                else
                {
                    IsExec = true;
                }

                PhotoPickViewModel.Param Param = new PhotoPickViewModel.Param
                {
                    SelectedPhotoIdList = new List<Guid>()
                };
                // This replaces the list built in the initializer, so the caller receives the same
                // list instance that this view model edits.
                Param.SelectedPhotoIdList = SelectedPhotoIdList;

                var pm = new NavigationParameters();
                pm.Add(PhotoPickGoBackParam, Param);

                if (DiarySetTrapGalleryData != null)
                {
                    pm.Add("DiarySetTrapGalleryData", DiarySetTrapGalleryData);
                }
                await Nav.GoBackAsync(pm);
                return;

            }));

        private DelegateCommand<PhotoPickViewModel.PhotoItemModel> _TapCommand;

        /// <summary>
        /// Receives the tapped tile. Because of IsExec, overlapping taps do nothing while one is
        /// running, including while the lock alert is open, since AlertDG is awaited before the
        /// flag clears.
        /// </summary>
        public DelegateCommand<PhotoPickViewModel.PhotoItemModel> TapCommand =>
                   _TapCommand ?? (_TapCommand = new DelegateCommand<PhotoPickViewModel.PhotoItemModel>(async (PhotoPickViewModel.PhotoItemModel x) => //<--誰tappしたか を xにうけとる。
                   {
                       if (IsExec == true)//対象Buttomが作動していたら
                       {
                           return;
                       }
                       else
                       {
                           IsExec = true;
                       }

                       try
                       {
                           // A locked tile is not toggled; the user only sees the alert.
                           if (x.isLock)
                           {
                               await AlertDG();
                           }
                           else
                           {
                               x.Checked = !x.Checked; //<-- 受け取った の Checked

                               // The Any checks keep the list free of duplicate ids and remove an
                               // id only when it is present.
                               if (x.Checked && !SelectedPhotoIdList.Any(d => d == x.PhotoId)) //x が trueで、photido が選択されてない
                               {
                                   SelectedPhotoIdList.Add(x.PhotoId); //の中に保存する。
                               }
                               else if (!x.Checked && SelectedPhotoIdList.Any(d => d == x.PhotoId)) //一致したら
                               {
                                   SelectedPhotoIdList.Remove(x.PhotoId);
                               }
                           }

                       }
                       catch { }
                       // The empty catch swallows any exception from the block above, so this
                       // reset still runs and later taps are not blocked.
                       IsExec = false;

                   }));

        /// <summary>
        /// Shown instead of toggling a locked tile; the message says the first photo cannot be
        /// changed.
        /// </summary>
        private async Task AlertDG()
        {
            await Dialog.DisplayAlertAsync("写真アラート", "最初の写真は、変更できません。", "OK");
        }


        /// <summary>
        /// Only stores the injected services; no data is read until OnNavigatedTo.
        /// </summary>
        public PhotoPickViewModel(INavigationService navigationService, IPageDialogService dialogService, Acr.UserDialogs.IUserDialogs acrDialog, AiForms.Dialogs.Abstractions.IDialog aiDialog)
            : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
        }


        /// <summary>
        /// Busy flag for the view. It is true from construction and during setup, and is set to
        /// false after base.OnNavigatedTo in every navigation mode.
        /// </summary>
        private bool _isReading = true;
        public bool isReading
        {
            get => _isReading;
            set => SetProperty(ref _isReading, value);
        }



        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                isReading = true;

                if (!parameters.ContainsKey(InParamName))
                {
                    throw new ArgumentNullException(InParamName);
                }
                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                var userId2 = dataUtil.CurrentLoggedInInfo.UserId;
                var imgMan2 = new ImageManager(Config.UserFilePath(userId2));

                // The value must be a Param with a non-null SelectedPhotoIdList; otherwise the
                // as-cast yields null and ToList below throws.
                var Param = parameters[InParamName] as PhotoPickViewModel.Param;
                DiarySetTrapGalleryData = null;
                // An optional pass-through value: it is cleared when absent, and Select returns it
                // unchanged.
                if (parameters.ContainsKey("DiarySetTrapGalleryData"))
                {
                    DiarySetTrapGalleryData = parameters["DiarySetTrapGalleryData"] as SetTrapGalleryModel;
                }

                // ToList copies the incoming ids, so changes to the caller's sequence do not reach
                // OriginalPhotoIdList.
                OriginalPhotoIdList = Param.SelectedPhotoIdList.ToList<Guid>();
                SelectedPhotoIdList = new List<Guid>();
                OriginalPhotoIdList.ForEach(item =>
                {
                    // SelectedPhotoIdList starts with the same ids as OriginalPhotoIdList but is a
                    // separate list, so taps do not change OriginalPhotoIdList.
                    SelectedPhotoIdList.Add(item);
                });

                // Registered before showSearchDropdown, because that method sets
                // SelectedSearchSpan and relies on this handler to build the first gallery.
                this.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(this.SelectedSearchSpan) && !IsExec)
                    {
                        showGallery(this.SelectedSearchSpan);
                    }
                };

                showSearchDropdown();


            }
            base.OnNavigatedTo(parameters);
            isReading = false;

        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Leaving by back navigation sets IsExec, so queued taps, another Select and span
            // changes do nothing on the departing page.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                IsExec = true;
            }
            base.OnNavigatedFrom(parameters);
        }
        /// <summary>
        /// Does nothing; all setup waits for OnNavigatedTo.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
        }

        private void showSearchDropdown()
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            // Midnight after today, used as the upper bound of the search.
            var TodayEnd =  TimeUtil.JstNow().Date.AddDays(1);
            // This steps back to day 1 of the current month, then 12 months further. For example,
            // on day 17 it adds -16 days to reach day 1, then goes to day 1 of the same month a
            // year earlier, so 13 calendar months are searched.
            var AMonthStart = TimeUtil.JstNow().Date.AddDays((TimeUtil.JstNow().Day - 1) * -1).AddMonths(-12);
            var rowPhotos =  new PhotoModel().Search(userId, false, AMonthStart, TodayEnd, dataUtil.ConnectionString);

            var monthList = new ObservableCollection<SearchSpan>();
            // Groups photos by a zero-padded yyyy.MM key, so the descending string sort puts the
            // newest month first. Each group becomes a span from day 1 of its month to day 1 of
            // the next month.
            rowPhotos.GroupBy(d => d.Timestamp.ToString("yyyy.MM")).OrderByDescending(d => d.Key)?.ToList().ForEach(key =>
            {
                var month = key.First().Timestamp;
                var monthStart = new DateTime(month.Year, month.Month, 1);
                var monthEnd = monthStart.AddMonths(1);
                // The year and month halves of the key are joined into the same yyyy年MM月 shape
                // used by the fallback and by the preselection below, so matching titles compare
                // equal.
                var title = key.Key.Split('.').ToList().First() + "年" + key.Key.Split('.').ToList().Last() + "月"; ;
                monthList.Add(new SearchSpan
                {
                    Title = title,
                    TimeSpanStart = monthStart,
                    TimeSpanEnd = monthEnd
                });
            });

            // When no photos fall in range, the current month is still offered, so the dropdown is
            // never empty and showGallery has a span to search.
            if (!monthList.Any())
            {
                string month = TimeUtil.JstNow().ToString("yyyy年MM月");
                DateTime monthStart = TimeUtil.JstNow().Date.AddDays((TimeUtil.JstNow().Day - 1) * -1);
                DateTime monthEnd = monthStart.AddMonths(1);
                monthList.Add(new SearchSpan
                {
                    Title = month,
                    TimeSpanStart = monthStart,
                    TimeSpanEnd = monthEnd
                });
            }

            SearchSpanList = monthList;


            //初期表示

            DateTime PhotoDateTime = DateTime.MinValue;
            // PhotoDateTime becomes the CreatedTime of the first original id found in the
            // database, and ids with no record are skipped. If none is found it stays at MinValue,
            // whose month lies outside the searched range and so matches no span title.
            OriginalPhotoIdList.ToList().ForEach(
             photoId =>
             {
                 var SearchRes = new PhotoModel().SearchPhotoId(userId, photoId, dataUtil.ConnectionString);
                 if (SearchRes.Any() && PhotoDateTime ==DateTime.MinValue)
                 {
                     PhotoDateTime = SearchRes.First().CreatedTime;
                 }
             }
            );
            // 削除された写真idは、defaultを 選ぶ予定のドロップボタンの項目表示一番上に表示する。
            SearchSpan tempSelect = new SearchSpan();
            // monthList always has at least one entry, so this branch always runs. The newest
            // month is the default, and a span whose title matches the month of PhotoDateTime
            // replaces it.
            if (SearchSpanList.Any())
            {
                tempSelect = SearchSpanList.First();

                SearchSpanList.ToList().ForEach(
                    item => {
                        if (item.Title == PhotoDateTime.ToString("yyyy年MM月"))
                        {
                            tempSelect = item;
                        }
                    }
                 );
                // SetProperty raises PropertyChanged only when the value changes. On first load it
                // changes from null, so showGallery runs.
                SelectedSearchSpan = tempSelect;

            }

        }

        /// <summary>
        /// Rebuilds the gallery for one span. The original photos come first, in
        /// OriginalPhotoIdList order, followed by the span's other photos, newest first by
        /// Timestamp.
        /// </summary>
        private void showGallery(SearchSpan Span)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(userId));

            var dataSource = new ObservableCollection<PhotoItemModel>();

            //削除された写真　を先頭に挿入する
            var OriginalGalleryIdlist = OriginalGallery();
            OriginalGalleryIdlist.ToList().ForEach(item => {
                dataSource.Add(item);
            });

            //終わり

            var rowPhotos = new PhotoModel().Search(userId, false, Span.TimeSpanStart, Span.TimeSpanEnd, dataUtil.ConnectionString);
            // Original photos are already at the top, so they are filtered out here; without this,
            // an original photo from this month would appear twice.
            rowPhotos
                .Where(_ => !OriginalGalleryIdlist.Any(org => org.PhotoId == _.PhotoId)) //削除された写真以外
                .OrderByDescending(d => d.Timestamp)
                .ToList()
                .ForEach(data =>
                {
                    var photoItemModel = new PhotoItemModel()
                    {
                        PhotoId = data.PhotoId,
                        UserId = userId,
                        PhotoDate = data.CreatedTime,
                        isLock =false
                    };

                    // Checked comes from SelectedPhotoIdList, so choices made while viewing other
                    // months show again.
                    photoItemModel.Checked = SelectedPhotoIdList.Any(d => d == data.PhotoId);
                    // Uses the small-size file if it exists; otherwise it uses the path
                    // ImageManager gives for Guid.Empty, so every tile gets an ImagePath.
                    var photo = imgMan.PhotoFileInfo(data.PhotoId, PhotoSize.S);
                    if (photo.Exists)
                    {
                        photoItemModel.ImagePath = photo.FullName;
                    }
                    else
                    {
                        photo = imgMan.PhotoFileInfo(Guid.Empty, PhotoSize.S);
                        photoItemModel.ImagePath = photo.FullName;
                    }
                    dataSource.Add(photoItemModel);
                });

            // Only the first tile can be locked, and only when it is checked. With originals
            // present this is the first original id, which starts selected and, once locked,
            // cannot be tapped off. With no originals it is whichever photo sorts first, if the
            // user has already selected it.
            if (dataSource.Count > 0)
            {
                if (dataSource[0].Checked == true)
                {
                    //一番最初の写真はロックする
                    dataSource[0].isLock = true;
                }
            }

            // Replacing the whole collection raises a single property change for the binding.
            GallerySource = dataSource;

        }

        /// <summary>
        /// Builds one tile per original id, even when the database has no record of that id, in
        /// which case PhotoDate stays MinValue. isLock is left false here, and showGallery decides
        /// the lock.
        /// </summary>
        private IEnumerable<PhotoItemModel> OriginalGallery()
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(userId));
            var result = new List<PhotoItemModel>();
            OriginalPhotoIdList.ToList().ForEach(photoId =>
            {
                var data = new PhotoModel().SearchPhotoId(userId, photoId, dataUtil.ConnectionString);
                DateTime PhotoDateTime = DateTime.MinValue;

                if (data.Any())
                {
                    PhotoDateTime = data.First().CreatedTime;
                }

                var photoItemModel = new PhotoPickViewModel.PhotoItemModel()
                {
                    PhotoId = photoId,
                    UserId = userId,
                    PhotoDate = PhotoDateTime
                };
                photoItemModel.Checked = SelectedPhotoIdList.Any(d => d == photoId);
                var photo = imgMan.PhotoFileInfo(photoId, PhotoSize.S);
                if (photo.Exists)
                {
                    photoItemModel.ImagePath = photo.FullName;
                }
                else
                {
                    photo = imgMan.PhotoFileInfo(Guid.Empty, PhotoSize.S);
                    photoItemModel.ImagePath = photo.FullName;
                }
                result.Add(photoItemModel);
            });
            return result;
        }

    }

}
