/*
 * Holds named font sizes as numeric strings, picked once in the constructor from the device type:
 * one set when the type is "ios" in any letter case, and a second set for every other value. The
 * properties stay settable, so callers can replace the constructor's values afterwards.
 */
using System;

namespace BraneNix.Lib.Client.Model
{
    public class FontSizeModel
    {
        public FontSizeModel(string DeviceType)
        {
            // ToLower lets "iOS" or "IOS" match as well, while a null DeviceType throws here
            // before any size is set.
            if (DeviceType.ToLower() == "ios")
            {
                Default = "18";

                Micro = "14";            //最小
                Small = "16";            //ちいさい
                MediumSmall = "17";      //中小      
                Medium = "19";           //中
                MediumLarge = "21";      //中大
                Large = "24";            //おおきい     

                Body = "18";             //本文
                Header = "19";           //見出し
                Title = "30";            //タイトル
                Subtitle = "24";         //サブタイトル      
                Caption = "14";          //キャプション
                EX15 = "17";
            }
            else
            {
                // Any other value, including an empty string, falls through to this set, where
                // every size is smaller than its iOS counterpart, e.g. Body 16 against 18 or Title
                // 24 against 30.
                Default = "14";

                Micro = "10";            //最小
                Small = "14";            //ちいさい
                MediumSmall = "15";      //中小      
                Medium = "17";           //中
                MediumLarge = "19";      //中大
                Large = "21";            //おおきい     

                Body = "16";             //本文
                Header = "17";           //見出し
                Title = "24";            //タイトル
                Subtitle = "16";         //サブタイトル      
                Caption = "12";          //キャプション
                Caption = "12";          //キャプション
                EX15 = "15";
            }
        }
        public string Default { get; set; }

        public string Micro { get; set; }
        public string Small { get; set; }
        public string MediumSmall { get; set; }
        public string MediumLarge { get; set; }
        public string Medium { get; set; }
        public string Large { get; set; }

        public string Body { get; set; }
        public string Header { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Caption { get; set; }
        public string EX15 { get; set; }
    }
}
