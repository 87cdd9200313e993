/*
 * Wraps one child view so a pinch zooms it and a pan moves it, through the child's Scale and
 * TranslationX/TranslationY. Both gesture handlers start from xOffset/yOffset, the translation
 * committed when a gesture completes. Translation is kept between zero and minus the extra size
 * gained by scaling. PinchEndTime lets the pan handler drop pan events that arrive right after a
 * pinch.
 */
using System;
using Xamarin.Forms;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    public class PinchToZoomContainer : ContentView
    {
        public double xOffset, yOffset;
        public double currentScale = 1;
        public double startScale = 1;
        /// <summary>
        /// Starts one second in the past so the 300 ms check in OnPanUpdated already passes on the
        /// first pan.
        /// </summary>
        public DateTime PinchEndTime = TimeUtil.JstNow().AddSeconds(-1);
        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                // A top-left anchor lets the translation math below measure every offset from the
                // child's origin.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }

            if (e.Status == GestureStatus.Running)
            {
                // Each update adds the pinch delta weighted by the scale at gesture start, and the
                // result never drops below 1; with startScale 2 and e.Scale 1.05 the scale grows
                // by 0.1.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                var renderedX = Content.X + xOffset;
                var deltaX = renderedX / Width;
                var deltaWidth = Width / (Content.Width * startScale);
                var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                var renderedY = Content.Y + yOffset;
                var deltaY = renderedY / Height;
                var deltaHeight = Height / (Content.Height * startScale);
                var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                // The offset moves left or up by the origin's share of the child's size times the
                // scale gained since the pinch began.
                var targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                var targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                // For a width of 100 at scale 2, Clamp is given -100 and 0 as bounds.
                Content.TranslationX = targetX.Clamp(-Content.Width * (currentScale - 1), 0);
                Content.TranslationY = targetY.Clamp(-Content.Height * (currentScale - 1), 0);
                Content.Scale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                // The next pinch or pan starts from the offsets committed here.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
                PinchEndTime = TimeUtil.JstNow();
            }
        }
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // For 300 ms after a pinch ends every pan event is dropped, Completed included, so
            // xOffset and yOffset keep the values the pinch committed.
            if (PinchEndTime.AddMilliseconds(300) < TimeUtil.JstNow())
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Running:
                        // Translate and ensure we don't pan beyond the wrapped user interface element bounds.
                        Content.TranslationX = Math.Max(Math.Min(0, xOffset + e.TotalX), -Math.Abs(Content.Width * Content.Scale - Content.Width));
                        // Same bound as the pinch: width 100 at scale 1.5 limits TranslationX to
                        // between -50 and 0.
                        Content.TranslationY = Math.Max(Math.Min(0, yOffset + e.TotalY), -Math.Abs(Content.Height * Content.Scale - Content.Height));
                        break;

                    case GestureStatus.Completed:
                        // Store the translation delta's of the wrapped user interface element.
                        xOffset = Content.TranslationX;
                        yOffset = Content.TranslationY;
                        break;
                }
            }
        }
    }
}
