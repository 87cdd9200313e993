/*
 * Shows the detail page for one of the user's own requests: its map pin, its photos, the trap type
 * label, the survey answers and whether the request can be reapplied. OnNavigatedTo does the work
 * in order. It takes the request passed from the list cell and fetches the survey answers from the
 * Web API. It then reloads the diary from the local database, works out the trap label, builds the
 * photo list and map pin, and marks the request as read on the server. The isNotOperation flag is
 * shared by all commands and dialogs so that only one navigation or dialog runs at a time.
 * showChild keeps the map dialog closed until the first load has finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.WebApi;
using Plugin.Media;
using Plugin.Permissions;
using Prism.Navigation;
using Prism.Services;
using Acr.UserDialogs;
using BraneNix.MobileApp.Control;
using System.IO;
using System.Reflection;
using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Core;
using ExifLib;

namespace BraneNix.MobileApp.ViewModels
{
    public class MyRequestPreviewViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;  //画面遷移用
        private readonly IPageDialogService Dialog;  //ダイアログ用
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;
        /// <summary>
        /// Set to true only at the end of OnNavigatedTo. Until then GoMapDetailExec does nothing,
        /// so the map dialog cannot open before the diary position has been loaded.
        /// </summary>
        private volatile bool showChild;
        private readonly Guid CurrentUserId;  //ログインしているユーザID

        /// <summary>
        /// Busy flag shared by every command and dialog handler. Each handler returns early while
        /// it is true and sets it before acting. The dialog handlers clear it when their dialog
        /// closes. The navigation handlers leave it set, and it is cleared again at the end of the
        /// next OnNavigatedTo.
        /// </summary>
        bool isNotOperation;
        #region プロパティ群
        /// <summary>
        /// フォントサイズ情報
        /// </summary>
        public FontSizeModel FontSize { get => new FontSizeModel(DeviceUtil.GetPlatform()); }
        //マーカーのアイコン
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }

        public bool _isReapply;
        /// <summary>
        /// Set in OnNavigatedTo from the request status: true only when the status equals 64.
        /// </summary>
        public bool isReapply
        {
            get => _isReapply;
            set => SetProperty(ref _isReapply, value);
        }

        public bool _LocationChenge;
        /// <summary>
        /// Result of LocationIsChenge for the loaded diary, i.e. whether the diary's position
        /// differs from its stored original position.
        /// </summary>
        public bool LocationChenge
        {
            get => _LocationChenge;
            set => SetProperty(ref _LocationChenge, value);
        }

        public MyRequestListViewModel.BonusExtendModel _MyRequestData;  //データ
        /// <summary>
        /// The request being shown. It is taken from the list cell parameter on a New navigation
        /// and kept across back navigations. Its Diary is replaced with the local database copy
        /// when one is found.
        /// </summary>
        public MyRequestListViewModel.BonusExtendModel MyRequestData  //データ
        {
            get => _MyRequestData;
            set => SetProperty(ref _MyRequestData, value);
        }

        private List<TrapModel> _TrapNameList;
        public List<TrapModel> TrapNameList
        {
            get => _TrapNameList;
            set { _TrapNameList = value; }
        }

        private ObservableCollection<ComplexPhotoId> _ImagePathList;  //画像パス
        /// <summary>
        /// Created on first read, so GetPhotoFileList can call Clear on it even before anything has
        /// been assigned.
        /// </summary>
        public ObservableCollection<ComplexPhotoId> ImagePathList //画像パス
        {
            get { return _ImagePathList ?? (_ImagePathList = new ObservableCollection<ComplexPhotoId>()); }
            set => SetProperty(ref _ImagePathList, value);
        }
        private ObservableCollection<PhotoModel> _PhotoDataList;  //画像パス
        public ObservableCollection<PhotoModel> PhotoDataList //画像パス
        {
            get { return _PhotoDataList ?? (_PhotoDataList = new ObservableCollection<PhotoModel>()); }
            set => SetProperty(ref _PhotoDataList, value);
        }
        /// <summary>
        /// Bound from the view. ImagePreview reads its PhotoId to decide whether a real photo was
        /// chosen.
        /// </summary>
        public ComplexPhotoId SelectedImage { get; set; }

        private ResendEnqueteList _EnqueteAnserList;
        /// <summary>
        /// Holds the survey answer status fetched from the server. It stays an empty list when the
        /// fetch fails.
        /// </summary>
        public ResendEnqueteList EnqueteAnserList
        {
            get => _EnqueteAnserList;
            set => SetProperty(ref _EnqueteAnserList, value);
        }

        private string _TrapName;
        public string TrapName  //罠の種類
        {
            get => _TrapName;
            set => SetProperty(ref _TrapName, value);
        }

        /// <summary>
        /// 編集ボタンをタップした時のコマンド
        /// </summary>
        private DelegateCommand<object> _GoEditCommand;
        /// <summary>
        /// Created once on first access and reused afterwards. The async lambda is not awaited by
        /// the command itself.
        /// </summary>
        public DelegateCommand<object> GoEditCommand =>
            _GoEditCommand ?? (_GoEditCommand = new DelegateCommand<object>(async o => await GoEditExec()));

        /// <summary>
        /// "GoEdit"ボタンクリック
        /// </summary>
        private async Task GoEditExec()
        {
            // Leaves the busy flag set after navigating, so repeated taps are ignored until this
            // page's OnNavigatedTo runs again.
            if (isNotOperation) { return; }
            isNotOperation = true;

            NavigationParameters param = new NavigationParameters();
            param.Add("DiaryModel", _MyRequestData.Diary);
            param.Add("RequestId", MyRequestData.RequestId);
            param.Add("RequestStatus", MyRequestData.Status);
            param.Add("FromView", "MyRequestPreview");
            // Opens the editor modally inside its own NavigationPage, tagging the source page so
            // the editor knows where it came from.
            await Nav.NavigateAsync("NavigationPage/DiaryEdit", param, useModalNavigation: true, animated: false);  //遷移先（DiaryEditView）に遷移
        }


        /// <summary>
        /// 再依頼のタップした時のコマンド
        /// </summary>
        private DelegateCommand<object> _GoMyReapplyCommand;
        public DelegateCommand<object> GoMyReapplyCommand =>
            _GoMyReapplyCommand ?? (_GoMyReapplyCommand = new DelegateCommand<object>(async o => await GoMyReapplyExec()));

        /// <summary>
        /// "GoMyReapply"ボタンクリック
        /// </summary>
        private async Task GoMyReapplyExec()
        {
            if (isNotOperation) { return; }
            isNotOperation = true;

            NavigationParameters param = new NavigationParameters();
            // The whole request record is passed along with the diary and id, so the edit page can
            // prefill the reapplication.
            param.Add("MyRegistListModel", _MyRequestData);
            param.Add("DiaryModel", _MyRequestData.Diary);
            param.Add("RequestId", MyRequestData.RequestId);
            param.Add("FromView", "MyRequestPreview");
            // Pushed onto the current navigation stack, not modally, unlike the diary edit page.
            await Nav.NavigateAsync("MyRequestEdit", param);  //遷移先（MyRequestEditView）に遷移
        }

        /// <summary>
        /// 地図表示位置
        /// </summary>
        private MapSpan _region;
        /// <summary>
        /// The map viewport. ShowPins sets it, and GetPhotoFileList sets it to the default region
        /// when building the photo list fails.
        /// </summary>
        public MapSpan Region { 
            get => _region;
            set => SetProperty(ref _region, value);
        }
        /// <summary>
        /// ピン一覧
        /// </summary>
        public ObservableCollection<Pin> PinList { get; set; }
        /// <summary>
        /// Pinの座標が変更された時 発生するイベント
        /// </summary>
        public event EventHandler PinChanged;
        /// <summary>
        /// エンケート回答登録通知
        /// </summary>
        public event EventHandler EnqueteInsert;



        /// <summary>
        /// "GoMapDetail"ボタンクリック
        /// </summary>
        private DelegateCommand<object> _GoMapDetailCommand;
        public DelegateCommand<object> GoMapDetailCommand =>
            _GoMapDetailCommand ?? (_GoMapDetailCommand = new DelegateCommand<object>(async o => await GoMapDetailExec()));
        private async Task GoMapDetailExec()
        {
            // Ignores taps until the first OnNavigatedTo has completed.
            if (showChild)
            {
                if (isNotOperation) { return; }
                isNotOperation = true;

                MapPreviewDialog.DialogArgs dialog = new MapPreviewDialog.DialogArgs
                {
                    Lat = _MyRequestData.Diary.Lat,
                    Lng = _MyRequestData.Diary.Lng,
                    Dialog = Dialog
                };

                // Whether the dialog returns true or is dismissed by tapping outside it, the busy
                // flag is cleared so the page accepts input again.
                if (await AiDialog.ShowAsync<MapPreviewDialog>(dialog))
                {
                    isNotOperation = false;
                }
                else
                {
                    //ダイアログの領域外をタップして閉じた時の処理
                    isNotOperation = false;
                }


            }
        }


        #endregion
        /// <summary>
        /// Loads the marker bitmaps and reads the logged-in user id from the local database once.
        /// The id is later used for photo storage paths and the mark-read call.
        /// </summary>
        public MyRequestPreviewViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog,IDialog aiDialog)
            : base(navigationService)
        {
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            Title = "";
            PinList = new ObservableCollection<Pin>();
            // The static marker list is rebuilt on each construction. Its order follows
            // MarkerAssets, so index 0 is the first asset.
            MarkrIconBitmap = LoadBitmapDescriptors();
            Nav = navigationService; //コンストラクタ引数のnavigationServiceをフィールドにセット
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            CurrentUserId = dataUtil.CurrentLoggedInInfo.UserId; // ログインしているユーザid取得
        }
        //PinIconのアセットファイルリスト
        private List<string> MarkerAssets = new List<string>{
            "BraneNix.MobileApp.Asset.marker-default.png",  //ステータスが作成中の場合
            "BraneNix.MobileApp.Asset.marker-active.png",  //ステータスが申請中の場合
            "BraneNix.MobileApp.Asset.marker-disable.png"  //ステータスが差戻し・却下の場合
        };

        /// <summary>
        /// 画面遷移完了後の処理
        /// </summary>
        /// <param name="parameters">遷移元から受け取ったパラメータ</param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The user id is read again here and used for the database and survey lookups in this
            // method.
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid userId = dataUtil.CurrentLoggedInInfo.UserId;
            try
            {
                //◆" GoBack "" があった場合（ビューA⇔ビューB間の遷移ではないので　return する）
                if (parameters.ContainsKey("GoBack"))
                {
                    // A GoBack parameter means the page is only being passed through. It forwards
                    // a fixed set of known parameters to the next page and skips all loading.
                    string GoBack = (string)parameters["GoBack"];
                    NavigationParameters Parame = new NavigationParameters();
                    //依頼情報
                    if (parameters.ContainsKey("MyRegistListModel")) { Parame.Add("MyRegistListModel", (MyRequestListViewModel.BonusExtendModel)parameters["MyRegistListModel"]); }
                    //DiaryModel
                    if (parameters.ContainsKey("DiaryModel")) { Parame.Add("DiaryModel", (DiaryModel)parameters["DiaryModel"]); }
                    //チーム情報
                    if (parameters.ContainsKey("TeamParam")) { Parame.Add("TeamParam", (TeamModel)parameters["TeamParam"]); }//チーム情報
                    //依頼ID
                    if (parameters.ContainsKey("RequestId")) Parame.Add("RequestId", (Guid)parameters["RequestId"]);//依頼ID
                    //戻るボタンで遷移元に戻った場合
                    if (GoBack == "MyRequestList")
                    {
                        //遷移パラメータの更新

                        await Nav.GoBackAsync(Parame);
                    }
                    else if (GoBack == "Login")
                    {
                        //遷移パラメータの更新
                        if (Parame.ContainsKey("DeviceUsageCheck")) Parame.Add("DeviceUsageCheck", "NG");  //デバイス申請チェックNG
                        await Nav.NavigateAsync("/NavigationPage/Login");
                    }
                    else
                    {
                        // For any other target, the GoBack value is forwarded so the previous page
                        // can continue the same relay.
                        Parame.Add("GoBack", (string)parameters["GoBack"]);  //戻り先フラグ
                        await Nav.GoBackAsync(Parame);
                    }
                    // Returns before the flag resets at the end of the method, so showChild and
                    // isNotOperation keep their previous values on this path.
                    return;
                }

                // Only a New navigation reads the list cell parameter. On a back navigation the
                // existing MyRequestData is kept and reloaded below.
                NavigationMode navMode = parameters.GetNavigationMode();
                var imgMan = new ImageManager(Config.UserFilePath(CurrentUserId));
                if (navMode == NavigationMode.New)
                {
                    if (parameters.Count == 0)
                    {
                        await Nav.GoBackAsync();
                    }
                    if (parameters.ContainsKey(MyRequestListViewModel.CellParameter))
                    {
                        // The cell parameter carries the selected row from the request list.
                        MyRequestData = (MyRequestListViewModel.BonusExtendModel)parameters[MyRequestListViewModel.CellParameter];
                    }
                    else
                    {
                        await Nav.GoBackAsync();
                    }
                }

                // The loading indicator covers only the survey fetch, because disposing it hides
                // the indicator.
                using (AcrDialog.Loading("データ取得中...", null, null, true, MaskType.None))
                {
                    // Assigned before the call, so a failed fetch (swallowed by the empty catch)
                    // still leaves a non-null empty list.
                    EnqueteAnserList = new ResendEnqueteList();
                    try
                    {
                        var ApiTemp = new RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
                        EnqueteAnserList = await ApiTemp.ResendGetEnqueteList(userId, MyRequestData.RequestId, true);  //エンケートの回答状況を取得
                    }
                    catch { }
                    // Raised inside the loading block whether or not the fetch succeeded, so
                    // subscribers refresh after each load attempt.
                    EnqueteInsert?.Invoke(this, new EventArgs());
                }
                // Replaces the request's diary with the local database record when one exists;
                // otherwise the diary passed in is kept.
                var data = await new DiaryModel().GetId(userId, MyRequestData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath);
                if (data != null)
                {
                    var photoname = data.Catch.QRCode;
                    MyRequestData.Diary = data;  //取得したDiary情報を移管
                }

                //罠種別の名称リストを取得 CatchStatusは複数取れるので行う
                new TrapModel(userId, Guid.Empty).AddDefault(dataUtil.ConnectionString);
                // Runs after AddDefault for the same user. Its result is not stored here.
                await new TrapModel().GetAll(userId, dataUtil.ConnectionString);


                //罠の種類の名称を取得
                TrapName = "―――";
                // Gun records use the first gun label. Other tool types fall through to the trap
                // label lookup below.
                if (_MyRequestData.Diary.Catch.ToolType == ToolType.ToolTypeGun)
                {
                    TrapName = Constant.GunTypeLabel.ToList().First().Value;
                }
                else
                {
                    // The value 2000 is read directly from TrapTypeLabel by key, without a trap
                    // record lookup.
                    if ((int)_MyRequestData.Diary.Catch.ToolType == 2000)
                    {
                        TrapName = Constant.TrapTypeLabel[2000];
                    }
                    else
                    {
                        // The first entry of TrapTypeLabel is dropped before searching. Lookups by
                        // trap type key are made only against the remaining entries.
                        List<KeyValuePair<int, string>> TrapTypeList = Constant.TrapTypeLabel.ToList().Skip(1).ToList();
                        try
                        {
                            var ans = await new TrapModel().Get(userId, _MyRequestData.Diary.Catch.TrapId ?? Guid.Empty, dataUtil.ConnectionString);
                            if (ans != null)
                            {
                                // A trap record with no type is shown with the Other label. For
                                // example, a record whose TrapEnum is null resolves to the
                                // TrapTypeOther key.
                                TrapType KeyIndex = ans.TrapEnum == null ? TrapType.TrapTypeOther : ans.TrapEnum.Value;
                                string trapname = TrapTypeList.Where(d => d.Key == (int)KeyIndex).First().Value;
                                TrapName = trapname;
                            }
                            else
                            {
                                // A missing trap record, or any exception during the lookup, also
                                // falls back to the Other label.
                                TrapName = TrapTypeList.Where(d => d.Key == (int)TrapType.TrapTypeOther).First().Value;
                            }
                        }
                        catch
                        {
                            TrapName = TrapTypeList.Where(d => d.Key == (int)TrapType.TrapTypeOther).First().Value;
                        }
                    }
                }

                //▼▼再依頼ボタンを表示するかどうかのフラグを設定
                if (_MyRequestData.Status == 64)
                {
                    // Controls whether the reapply button is shown for this request.
                    isReapply = true;
                }
                else
                {
                    isReapply = false;
                }
                // Builds the photo list and places the map pin from the diary just loaded. It must
                // run after the diary replacement above.
                GetPhotoFileList(MyRequestData);  //写真一覧を取得

                RequestApi api = new RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
                List<Lib.Client.WebApi.RequestApi.MarkReadArg> args = new List<Lib.Client.WebApi.RequestApi.MarkReadArg>();
                // A single entry marks this request as read for the current user and the request's
                // responsible organization.
                args.Add(new Lib.Client.WebApi.RequestApi.MarkReadArg
                {
                    UserId = CurrentUserId,
                    OrganizationId = MyRequestData.ResponsibleOrganization,
                    ReqestId = MyRequestData.RequestId
                });

                await api.MarkReadForMember(args);
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends them at that point. The message is read but
                // not shown, and the method continues with the location check and flag resets.
                var t = ex.Message;
            }

            // This runs outside the try block; with no MyRequestData it counts as unchanged.
            LocationChenge = LocationIsChenge(MyRequestData?.Diary);

            // The base call comes after all loading, followed by enabling the map dialog and
            // clearing the busy flag.
            base.OnNavigatedTo(parameters);
            showChild = true;
            isNotOperation = false;
        }

        /// <summary>
        /// 位置情報が元の位置から変更されているかどうか
        /// </summary>
        /// <param name="diaryData">日誌情報</param>
        private bool LocationIsChenge(DiaryModel diaryData)
        {
            bool isChenge = false;
            try
            {
                // Without both original coordinates there is nothing to compare, so the position
                // counts as unchanged. A null diaryData throws and lands in the catch, which also
                // gives false.
                if (!diaryData.LatOriginal.HasValue || !diaryData.LngOriginal.HasValue)
                {
                    isChenge = false;
                }
                else if ((double)diaryData.LatOriginal.Value == diaryData.Lat && (double)diaryData.LngOriginal.Value == diaryData.Lng)
                {
                    isChenge = false;
                }
                else
                {
                    // The comparison is exact after casting the originals to double. For example,
                    // LatOriginal 35.0 against Lat 35.0001 gives true.
                    isChenge = true;
                }
            }
            catch
            {
                isChenge = false;
            }
            return isChenge;
        }

        /// <summary>
        /// 画像情報を取得
        /// </summary>
        /// <param name="Src">BonusExtendModel.cs</param>
        private void GetPhotoFileList(MyRequestListViewModel.BonusExtendModel Src)
        {
            try
            {
                // A null source goes straight to the catch, which resets Region to the default.
                if (Src == null) throw new ArgumentNullException();
                DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
                // Photos are searched under the requester's id, while each ComplexPhotoId below
                // uses the diary owner's id.
                Guid userId = Src.RequestFrom;

                PhotoModel firstPhotoData = new PhotoModel
                {
                    Lat = DeviceUtil.regionInit.Center.Latitude,
                    Lng = DeviceUtil.regionInit.Center.Longitude,
                };
                // Both lists are cleared together so that their indexes stay aligned, one
                // PhotoModel per ComplexPhotoId.
                PhotoDataList.Clear();
                ImagePathList.Clear();
                if (Src.Diary != null)
                {
                    if (Src.Diary.PhotoIdList != null)
                    {
                        ///画像の緯度経度の情報を取得し地図の表示位置を提示
                        ///Catch情報にあるPhotoId一覧を回し、対象のPhotoIdの撮影日時(Timestamp)を取得（重複している場合は日付が最古のものから選択されます）

                        new PhotoModel().SearchPhotoIdList(userId, Src.Diary.PhotoIdList.ToList(), dataUtil.ConnectionString)
                        .ToList().ForEach(photoData =>
                        {
                            // Keeps only search results whose PhotoId is in the diary's list. The
                            // order follows the search results, not PhotoIdList.
                            if (Src.Diary.PhotoIdList.Any(d => d == photoData.PhotoId))
                            {
                                ImagePathList.Add(new ComplexPhotoId(Src.Diary.UserId, photoData.PhotoId, PhotoSize.Raw));
                                PhotoDataList.Add(photoData);
                            }
                        });
                    }
                }

                // With no photos, one placeholder with an empty PhotoId is added so the image view
                // has an entry, and the pin is timestamped with the current JST time.
                if (!ImagePathList.Any())
                {
                    ImagePathList.Add(new ComplexPhotoId(Src.RequestFrom, Guid.Empty, PhotoSize.Raw));
                    firstPhotoData.PhotoId = Guid.Empty;
                    firstPhotoData.Timestamp = TimeUtil.JstNow();
                }
                else
                {
                    // With photos, the first search result supplies the pin's timestamp, id and
                    // initial position.
                    firstPhotoData = PhotoDataList.First();
                }
                // The diary position replaces the photo position only when both coordinates are
                // greater than zero. A null Diary throws here, and the catch sets the default
                // region without updating the pins.
                if (Src.Diary.Lat > 0 && Src.Diary.Lng > 0)
                {
                    //画像データに位置情報が存在しない場合は依頼者の投稿時点の位置（写真を撮影した場所ではない）を描画
                    firstPhotoData.Lat = Src.Diary.Lat;
                    firstPhotoData.Lng = Src.Diary.Lng;

                }
                //ピンを地図にセットする
                ShowPins(firstPhotoData);
            }
            catch
            {
                //エラーが発生した場合は Debug画面で表示している候補位置（東京）を地図表示の中心位置にする
                 Region = DeviceUtil.regionInit;
            }
        }
        /// <summary>
        /// 写真プレビュー画面表示
        /// </summary>
        /// <returns></returns>
        public async Task ImagePreview()
        {
            // The placeholder entry has an empty PhotoId, so tapping it does not open the preview.
            if (SelectedImage.PhotoId == Guid.Empty) return;

            if (isNotOperation) { return; }
            isNotOperation = true;

            Control.PhotoPinchDialog.DialogArgs dialog = new Control.PhotoPinchDialog.DialogArgs
            {
                ImageFilePath = SelectedImage,
                Dialog = Dialog
            };
            // Both dialog results clear the busy flag, in the same way as the map dialog.
            if (await AiDialog.ShowAsync<PhotoPinchDialog>(dialog))
            {
                isNotOperation = false;
            }
            else
            {
                //ダイアログの領域外をタップして閉じた時の処理
                isNotOperation = false;
            }
        }
        /// <summary>
        /// ピンをマップにセットする
        /// </summary>
        /// <param name="Photo"></param>
        private void ShowPins(PhotoModel Photo)
        {
            // Builds exactly one pin from the given photo, using the first marker icon, with its
            // Tag set to the PhotoId.
            var wkList = new ObservableCollection<Lib.Core.Position>();
            var wLatLongs = new ObservableCollection<Pin>();
            wLatLongs.Add(new Pin  //捕獲位置
            {
                Label = Photo.Timestamp.ToString("yyyy.MM.dd HH:mm:ss"),
                Tag = Photo.PhotoId,
                Position = new Xamarin.Forms.GoogleMaps.Position(Photo.Lat, Photo.Lng),
                Icon = MarkrIconBitmap[0],
            });
            // The same point feeds the bounds calculation, with null as the second input to
            // MergePoints.
            wkList.Add(new Lib.Core.Position(Photo.Lat, Photo.Lng));
            // 緯度経度情報と割当地域情報より最小値最大値を計算し枠を取得
            var limitPoints = MapUtil.CalcLimits(MapUtil.MergePoints(wkList, null));
            // 位置リストの作成
            var mapPositions = new ObservableCollection<Xamarin.Forms.GoogleMaps.Position>();
            // The limit points from MapUtil become the corners used to build the map bounds.
            limitPoints.ToList().ForEach(pos => mapPositions.Add(new Xamarin.Forms.GoogleMaps.Position(pos.Lat, pos.Lng)));
            // 可変リストをセットして、適切な大きさで表示枠を取得
            var wRegion = MapSpan.FromBounds(Bounds.FromPositions(mapPositions));
            //表示最低1km圏で表示
            if (wRegion.Radius.Meters < Xamarin.Forms.GoogleMaps.Distance.FromKilometers(1D).Meters)
            {
                // A single point gives bounds with almost no size, so any radius under 1 km is
                // replaced by a 3 km radius around the same center. For example, a radius of 0 m
                // becomes 3000 m.
                wRegion = MapSpan.FromCenterAndRadius(wRegion.Center, Xamarin.Forms.GoogleMaps.Distance.FromKilometers(3D));
            }
            // 表示枠を保持
            Region = wRegion;
            // ピン情報の登録
            PinList.Clear();
            // Region is set first, then PinList is refilled, then PinChanged is raised, so
            // listeners see both updates when they redraw.
            wLatLongs.ToList().ForEach(item => PinList.Add(item));

            // 地図描画の合図
            PinChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// ピンの画像を取得
        /// </summary>
        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var bitmapDescriptors = new List<BitmapDescriptor>();
            // Each name in MarkerAssets becomes one BitmapDescriptor read from the assembly's
            // embedded resources, in the same order.
            bitmapDescriptors.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return bitmapDescriptors;
        }
        private Stream GetResourceStream(string fileName)
        {
            // Looks the name up in the assembly that defines this view model. A null name is
            // passed as an empty string.
            return GetType().GetTypeInfo().Assembly.GetManifestResourceStream(fileName ?? "");
        }
    }
}
