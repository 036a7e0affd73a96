/*
 * Plays a list of sprites as a slideshow on one UI Toolkit element, and raises OnCutsceneComplete
 * after the last one. Each sprite fades in, is held, and then fades out before the next one
 * starts. SetImages starts the PlaySlideshow coroutine, which loops from _currentIndex. Clicks and
 * submit events go through HandleAdvance, which stops that coroutine and restarts either
 * ContinueFromDisplay or PlaySlideshow from the current index. Each restart is stored in
 * _slideCoroutine so the next stop reaches the live routine. Durations stay at zero until
 * Configure sets them, and a zero-length phase ends without waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace _Project.Code.Gameplay.UI.Screens
{
    [RequireComponent(typeof(UIDocument))]
    public class CutsceneScreen : MonoBehaviour
    {
        /// <summary>
        /// Raised once the last slide has faded out or been skipped, and also at once when
        /// SetImages receives null or an empty list.
        /// </summary>
        public event Action OnCutsceneComplete;
        private UIDocument _document;
        private VisualElement _imageElement;
        private IReadOnlyList<Sprite> _images;
        /// <summary>
        /// Index of the slide being shown, and PlaySlideshow resumes from it on each restart. A
        /// value equal to _images.Count means the slideshow is finished.
        /// </summary>
        private int _currentIndex;
        private float _fadeInDuration;
        private float _fadeOutDuration;
        private float _displayDuration;
        private Coroutine _slideCoroutine;
        /// <summary>
        /// True only while a fade is running. HandleAdvance uses it to choose between snapping the
        /// slide to full opacity and skipping to the next slide.
        /// </summary>
        private bool _isTransitioning;

        private void Awake()
        {
            _document = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            var root = _document.rootVisualElement;

            if (root == null)
            {
                return;
            }

            _imageElement = root.Q<VisualElement>("cutscene-image");
            root.RegisterCallback<ClickEvent>(OnClick);
            root.RegisterCallback<NavigationSubmitEvent>(OnSubmit);
            root.focusable = true;

            // Focus the root so it receives navigation events
            root.schedule.Execute(() => root.Focus()).StartingIn(50);

            if (_imageElement != null)
            {
                // The image starts transparent so the first fade-in rises from zero.
                _imageElement.style.opacity = 0f;
            }
        }

        private void OnDisable()
        {
            if (_slideCoroutine != null)
            {
                StopCoroutine(_slideCoroutine);
            }

            var root = _document?.rootVisualElement;

            root?.UnregisterCallback<ClickEvent>(OnClick);

            if (root == null)
            {
                return;
            }

            root.UnregisterCallback<NavigationSubmitEvent>(OnSubmit);
        }

        public void Configure(float fadeIn, float fadeOut, float display)
        {
            // Non-positive inputs fall back to defaults, so Configure(0, 1, -2) gives a 0.5 s
            // fade-in, a 1 s fade-out and a 3 s display.
            _fadeInDuration = fadeIn > 0f ? fadeIn : 0.5f;
            _fadeOutDuration = fadeOut > 0f ? fadeOut : 0.5f;
            _displayDuration = display > 0f ? display : 3f;
        }

        public void SetImages(IReadOnlyList<Sprite> images)
        {
            if (images == null || images.Count == 0)
            {
                OnCutsceneComplete?.Invoke();
                return;
            }

            _images = images;
            _currentIndex = 0;

            // Any slideshow already running is stopped, so only the new coroutine writes to the
            // element.
            if (_slideCoroutine != null)
            {
                StopCoroutine(_slideCoroutine);
            }

            _slideCoroutine = StartCoroutine(PlaySlideshow());
        }

        public void Clear()
        {
            if (_slideCoroutine != null)
            {
                StopCoroutine(_slideCoroutine);
            }

            _images = null;
            _currentIndex = 0;
            _isTransitioning = false;

            if (_imageElement != null)
            {
                // Removing the background keeps the old sprite from showing on the next enable or
                // SetImages.
                _imageElement.style.backgroundImage = StyleKeyword.None;
                _imageElement.style.opacity = 0f;
            }
        }

        private IEnumerator PlaySlideshow()
        {
            while (_currentIndex < _images.Count)
            {
                var currentImage = _images[_currentIndex];
                _imageElement.style.backgroundImage = new StyleBackground(currentImage);

                // Fade in
                _isTransitioning = true;
                yield return FadeImage(0f, 1f, _fadeInDuration);
                _isTransitioning = false;

                // Display for a duration or until click
                var elapsed = 0f;

                // Each frame adds Time.deltaTime, so a 3 s display lasts until the summed frame
                // time reaches 3. A click ends this wait by stopping the coroutine, not through
                // this check.
                while (elapsed < _displayDuration && _currentIndex < _images.Count)
                {
                    elapsed += Time.deltaTime;
                    yield return null;
                }

                // Fade out (unless already advanced by click)
                if (_currentIndex < _images.Count)
                {
                    _isTransitioning = true;
                    yield return FadeImage(1f, 0f, _fadeOutDuration);
                    _isTransitioning = false;
                }

                _currentIndex++;
            }

            // All images shown — trigger completion
            OnCutsceneComplete?.Invoke();
        }

        private IEnumerator FadeImage(float from, float to, float duration)
        {
            if (_imageElement == null)
            {
                yield break;
            }

            var elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // Clamping keeps t at 1 on the frame where elapsed passes duration. With duration
                // 0.5 and elapsed 0.25, a fade from 0 to 1 gives opacity 0.5.
                var t = Mathf.Clamp01(elapsed / duration);
                _imageElement.style.opacity = Mathf.Lerp(from, to, t);
                yield return null;
            }

            // When duration is zero or negative the loop never runs, so this line alone sets the
            // target opacity.
            _imageElement.style.opacity = to;
        }

        private void OnClick(ClickEvent evt)
        {
            HandleAdvance();
        }

        private void OnSubmit(NavigationSubmitEvent evt)
        {
            HandleAdvance();
        }

        private void HandleAdvance()
        {
            // Nothing to advance before SetImages, after Clear, or once the last slide is done.
            if (_images == null || _currentIndex >= _images.Count)
            {
                return;
            }

            // If mid-transition, show the current image immediately instead of skipping
            if (_isTransitioning)
            {
                if (_slideCoroutine != null)
                {
                    StopCoroutine(_slideCoroutine);
                }

                _imageElement.style.opacity = 1f;
                _isTransitioning = false;
                // ContinueFromDisplay holds the slide briefly and then fades it out. A click
                // during that fade-out finds _isTransitioning set again, so the slide snaps back
                // to full opacity and this routine restarts for the same index.
                _slideCoroutine = StartCoroutine(ContinueFromDisplay());
                return;
            }

            // During display phase, skip to next image
            AdvanceImage();
        }

        private IEnumerator ContinueFromDisplay()
        {
            // During this 0.1 s pause _isTransitioning is false, so a click goes to AdvanceImage
            // and skips straight to the next slide.
            yield return new WaitForSeconds(0.1f);

            _isTransitioning = true;
            yield return FadeImage(1f, 0f, _fadeOutDuration);
            _isTransitioning = false;

            _currentIndex++;

            // Restarting PlaySlideshow at the new index shows the next slide with its own fade-in.
            // Past the last slide, the completion event fires instead.
            if (_currentIndex < _images.Count)
            {
                _slideCoroutine = StartCoroutine(PlaySlideshow());
                yield break;
            }

            OnCutsceneComplete?.Invoke();
        }

        private void AdvanceImage()
        {
            if (_slideCoroutine != null)
            {
                StopCoroutine(_slideCoroutine);
            }

            _currentIndex++;

            if (_currentIndex < _images.Count)
            {
                // Opacity is reset so the next slide fades in from transparent instead of starting
                // at the previous slide's level.
                _imageElement.style.opacity = 0f;
                _slideCoroutine = StartCoroutine(PlaySlideshow());
                return;
            }

            // Once _currentIndex equals the count, HandleAdvance returns early, so further clicks
            // do not raise completion again.
            OnCutsceneComplete?.Invoke();
        }
    }
}
