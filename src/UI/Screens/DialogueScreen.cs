/*
 * Plays a scripted conversation on a UI Toolkit document. Each line animates a portrait into one
 * of three slots and then types its text one character at a time. A click or submit either
 * finishes the typing or moves to the next line. SetDialogue starts a run, and ShowLine and
 * TransitionToCharacter build a DOTween sequence whose completion starts the TypeText coroutine;
 * HandleAdvance drives every step after that. The _isTransitioning and _isTyping flags gate input,
 * and OnDialogueComplete is raised when the index passes the last line or when the list given is
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;
using _Project.Code.Gameplay.Audio;
using _Project.Code.Gameplay.Sections;

namespace _Project.Code.Gameplay.UI.Screens
{
    [RequireComponent(typeof(UIDocument))]
    public class DialogueScreen : MonoBehaviour
    {
        /// <summary>
        /// Used whenever Configure gets a non-positive speed, and restored on every OnEnable.
        /// </summary>
        [SerializeField] private float _defaultCharactersPerSecond = 30f;
        [SerializeField] private float _defaultAnimationDuration = 0.4f;
        
        /// <summary>
        /// Working values read by TypeText and the tween builders; Configure sets them and OnEnable
        /// resets them to the defaults.
        /// </summary>
        private float _charactersPerSecond;
        private float _animationDuration;

        private UIDocument _document;
        private VisualElement _background;
        private VisualElement _characterLeft;
        private VisualElement _characterCenter;
        private VisualElement _characterRight;
        private Label _speakerLabel;
        private Label _dialogueLabel;
        private VisualElement _continueIndicator;

        /// <summary>
        /// The current script; while it is null, HandleAdvance ignores any press that is not
        /// finishing a typed line.
        /// </summary>
        private IReadOnlyList<DialogueLine> _lines;
        private int _currentLineIndex;
        private Coroutine _typingCoroutine;
        private Sequence _activeSequence;
        private bool _isTyping;
        private string _fullText;
        /// <summary>
        /// The slot holding the current speaker, and its position. The next transition plays this
        /// slot's exit tween, and a line for the same slot only swaps the portrait.
        /// </summary>
        private VisualElement _currentCharacter;
        private SpeakerPosition _currentPosition;
        /// <summary>
        /// True from the start of a transition until its sequence completes; HandleAdvance drops
        /// every press in that time.
        /// </summary>
        private bool _isTransitioning;
        
        private IAudioService _audioService;

        public event Action OnDialogueComplete;

        private void Awake()
        {
            _document = GetComponent<UIDocument>();
            
            // TryGet may leave _audioService null, so each audio call below uses the
            // null-conditional operator.
            Core.Services.ServiceLocator.TryGet(out _audioService);
        }

        private void OnEnable()
        {
            var root = _document.rootVisualElement;
            if (root == null) return;
            
            _background = root.Q<VisualElement>("background");
            _characterLeft = root.Q<VisualElement>("character-left");
            _characterCenter = root.Q<VisualElement>("character-center");
            _characterRight = root.Q<VisualElement>("character-right");
            _speakerLabel = root.Q<Label>("speaker");
            _dialogueLabel = root.Q<Label>("dialogue");
            _continueIndicator = root.Q<VisualElement>("continue-indicator");
          
            // Input is caught on the root, so a click anywhere on the document advances the
            // dialogue.
            root.RegisterCallback<ClickEvent>(OnClick);
            root.RegisterCallback<NavigationSubmitEvent>(OnSubmit);
            root.focusable = true;
           
            // Focus is requested on the element scheduler after 50 ms rather than at once;
            // NavigationSubmitEvent reaches the root only while it holds focus.
            root.schedule.Execute(() => root.Focus()).StartingIn(50);
            
            // This overwrites any earlier Configure call, so a Configure call made before the
            // screen is enabled has no lasting effect.
            _charactersPerSecond = _defaultCharactersPerSecond;
            _animationDuration = _defaultAnimationDuration;
            
            SetAllCharactersHidden();
            HideContinueIndicator();
        }

        private void OnDisable()
        {
            if (_typingCoroutine != null) StopCoroutine(_typingCoroutine);
            // The line stays marked as typing, so a press after a re-enable completes it.
            if (_isTyping) _audioService?.StopTyping();
            _activeSequence?.Kill();
            
            var root = _document?.rootVisualElement;
            root?.UnregisterCallback<ClickEvent>(OnClick);
            root?.UnregisterCallback<NavigationSubmitEvent>(OnSubmit);
        }

        public void Configure(float cps, float animDuration)
        {
            // Non-positive input falls back to the serialized defaults: Configure(0, 0.6f) gives
            // 30 characters per second with the stock default and a 0.6 s animation.
            _charactersPerSecond = cps > 0 ? cps : _defaultCharactersPerSecond;
            _animationDuration = animDuration > 0 ? animDuration : _defaultAnimationDuration;
        }

        public void SetBackground(Sprite bg)
        {
            if (_background == null) return;
            
            // A null sprite hides the background element instead of clearing its image.
            if (bg != null)
            {
                _background.style.backgroundImage = new StyleBackground(bg);
                _background.style.display = DisplayStyle.Flex;
            }
            else
            {
                _background.style.display = DisplayStyle.None;
            }
        }

        public void SetDialogue(IReadOnlyList<DialogueLine> lines)
        {
            // A null or empty script finishes at once, raising OnDialogueComplete before anything
            // is shown.
            if (lines == null || lines.Count == 0)
            {
                OnDialogueComplete?.Invoke();
                return;
            }

            _lines = lines;
            _currentLineIndex = 0;
            // Forgetting the previous slot makes the first line play its full enter animation,
            // even when it uses the same position as the last run.
            _currentCharacter = null;
            ShowLine();
        }

        public void Clear()
        {
            if (_typingCoroutine != null) StopCoroutine(_typingCoroutine);
            if (_isTyping) _audioService?.StopTyping();
            _isTyping = false;
            // DOTween's Kill does not fire the sequence's OnComplete by default, so a transition
            // cut off here never starts typing.
            _activeSequence?.Kill();
            
            _lines = null;
            _currentLineIndex = 0;
            _currentCharacter = null;

            if (_speakerLabel != null) _speakerLabel.text = "";
            if (_dialogueLabel != null) _dialogueLabel.text = "";
            
            SetAllCharactersHidden();
        }

        private void SetAllCharactersHidden()
        {
            if (_characterLeft != null) _characterLeft.style.opacity = 0;
            if (_characterCenter != null) _characterCenter.style.opacity = 0;
            if (_characterRight != null) _characterRight.style.opacity = 0;
        }

        private void ShowLine()
        {
            if (_lines == null || _currentLineIndex >= _lines.Count) return;

            var line = _lines[_currentLineIndex];
            var speakerName = line.Speaker ?? "";
            
            HideContinueIndicator();
            
            // The full text is stored before the transition because HandleAdvance writes it out at
            // once when a press cuts typing short.
            _fullText = line.Text ?? "";
            if (_dialogueLabel != null) _dialogueLabel.text = "";
            // Both labels stay empty while the portrait animates; the speaker name is set in the
            // completion callback, at the same moment typing starts.
            if (_speakerLabel != null) _speakerLabel.text = "";
            
            TransitionToCharacter(line.Portrait, line.Position, line.EnterAnimation, () =>
            {
                if (_speakerLabel != null) _speakerLabel.text = speakerName;
                // Any earlier typing coroutine is stopped so that two coroutines never write to
                // the label at once.
                if (_typingCoroutine != null) StopCoroutine(_typingCoroutine);
                _typingCoroutine = StartCoroutine(TypeText(_fullText));
            });
        }

        private void TransitionToCharacter(Sprite portrait, SpeakerPosition pos, DialogueAnimation enterAnim, Action onComplete)
        {
            // Killing the previous sequence drops its completion callback, so a line interrupted
            // mid-transition never starts typing.
            _activeSequence?.Kill();
            _activeSequence = DOTween.Sequence();
            _isTransitioning = true;

            var targetElement = GetElement(pos);
            
            // Same slot as the current speaker: no tween runs, the portrait is swapped in place,
            // and typing starts synchronously inside this call.
            if (targetElement == _currentCharacter)
            {
                if (portrait != null) targetElement.style.backgroundImage = new StyleBackground(portrait);
                _isTransitioning = false;
                onComplete?.Invoke();
                return;
            }

            if (_currentCharacter != null)
            {
                // Append chains tweens, so the old speaker's exit plays fully before the new one
                // enters.
                _activeSequence.Append(CreateExitTween(_currentCharacter, _currentPosition));
            }

            // Without a portrait or a slot element, no enter tween is added and the target is not
            // faded in, yet it still becomes the current slot.
            if (portrait != null && targetElement != null)
            {
                targetElement.style.backgroundImage = new StyleBackground(portrait);
                _activeSequence.Append(CreateEnterTween(targetElement, pos, enterAnim));
            }

            _activeSequence.OnComplete(() =>
            {
                _isTransitioning = false;
                onComplete?.Invoke();
            });

            // The current slot is updated at once, before the tweens finish, so the next
            // transition exits from this slot.
            _currentCharacter = targetElement;
            _currentPosition = pos;
        }
        
        private Tween CreateEnterTween(VisualElement el, SpeakerPosition pos, DialogueAnimation anim)
        {
            // Sets the starting pose: fully transparent, with a start offset and scale chosen by
            // the animation.
            el.style.opacity = 0;
            var slideOffset = GetSlideOffset(pos);
            
            // The center slot keeps a -50% horizontal translate and never slides, whatever the
            // animation.
            if (pos == SpeakerPosition.Center)
                el.style.translate = new StyleTranslate(new Translate(Length.Percent(-50), 0));
            else if (anim == DialogueAnimation.SlideIn)
                el.style.translate = new StyleTranslate(new Translate(slideOffset, 0));
            else
                el.style.translate = new StyleTranslate(new Translate(0, 0));
            
            if (anim == DialogueAnimation.Pop)
                el.style.scale = new StyleScale(new Scale(new Vector2(0.5f, 0.5f)));
            else
                el.style.scale = new StyleScale(new Scale(Vector2.one));

            // progress is the tweened value from 0 to 1; the setter maps it onto opacity, offset
            // and scale on every update, over _animationDuration with OutQuad easing.
            var progress = 0f;
            
            return DOTween.To(() => progress, x =>
            {
                progress = x;
                el.style.opacity = x;
                
                if (anim == DialogueAnimation.SlideIn && pos != SpeakerPosition.Center)
                {
                    // Slides from the side offset back to rest: a left slot at x = 0.5 sits at
                    // Lerp(-400, 0, 0.5) = -200 px.
                    var currentOffset = Mathf.Lerp(slideOffset, 0f, x);
                    el.style.translate = new StyleTranslate(new Translate(currentOffset, 0));
                }
                        
                if (anim == DialogueAnimation.Pop)
                {
                    // Pop grows from half size, so x = 0.5 gives a scale of 0.75.
                    var currentScale = Mathf.Lerp(0.5f, 1f, x);
                    el.style.scale = new StyleScale(new Scale(new Vector2(currentScale, currentScale)));
                }
            }, 1f, _animationDuration).SetEase(Ease.OutQuad);
        }

        private Tween CreateExitTween(VisualElement el, SpeakerPosition pos)
        {
            // Mirrors the enter tween: fades from 1 to 0 and slides outward to the side offset,
            // easing in, over half the animation time (0.2 s with the 0.4 s default).
            var endOffset = GetSlideOffset(pos);
            var progress = 0f;
            
            return DOTween.To(() => progress, x =>
            {
                progress = x;
                el.style.opacity = 1f - x;
                        
                if (pos != SpeakerPosition.Center)
                {
                    var currentOffset = Mathf.Lerp(0f, endOffset, x);
                    el.style.translate = new StyleTranslate(new Translate(currentOffset, 0));
                }
            }, 1f, _animationDuration * 0.5f).SetEase(Ease.InQuad);
        }

        /// <summary>
        /// Pixel offsets for the slide tweens; Center gets 0, so it only fades.
        /// </summary>
        private float GetSlideOffset(SpeakerPosition pos) => pos switch
        { 
            SpeakerPosition.Left => -400f, 
            SpeakerPosition.Right => 400f, 
            _ => 0f 
        };

        /// <summary>
        /// Every position other than Left and Right maps to the center element.
        /// </summary>
        private VisualElement GetElement(SpeakerPosition pos) => pos switch 
        { 
            SpeakerPosition.Left => _characterLeft,
            SpeakerPosition.Right => _characterRight,
            _ => _characterCenter 
        };

        /// <summary>
        /// Reveals one more character per wait, in real time, so it keeps running when
        /// Time.timeScale is 0. At 30 characters per second each step waits about 0.033 s, and
        /// since each yield lasts at least a frame, the rate cannot exceed the frame rate. An empty
        /// string skips the loop and shows the continue indicator at once.
        /// </summary>
        private IEnumerator TypeText(string text)
        {
            _isTyping = true;
            
            _audioService?.PlayTyping();
            
            _dialogueLabel.text = "";
            var delay = 1f / _charactersPerSecond;
                    
            for (var i = 0; i < text.Length; i++)
            {
                _dialogueLabel.text = text.Substring(0, i + 1);
                yield return new WaitForSecondsRealtime(delay);
            }
                    
            _isTyping = false;
            _audioService?.StopTyping();
            ShowContinueIndicator();
        }
        
        private void OnClick(ClickEvent evt) => HandleAdvance();
        private void OnSubmit(NavigationSubmitEvent evt) => HandleAdvance();

        /// <summary>
        /// A press during a transition is ignored. During typing it completes the line at once;
        /// otherwise it moves to the next line, or raises OnDialogueComplete once the index passes
        /// the last one.
        /// </summary>
        private void HandleAdvance()
        {
            if (_isTransitioning) return;
            if (_isTyping)
            {
                if (_typingCoroutine != null) StopCoroutine(_typingCoroutine);
                _dialogueLabel.text = _fullText;
                _isTyping = false;
                _audioService?.StopTyping();
                ShowContinueIndicator();
            }
            else
            {
                if (_lines == null) return;

                _currentLineIndex++;
            
                // _lines stays set after the last line, so every later press raises
                // OnDialogueComplete again until Clear or a new SetDialogue.
                if (_currentLineIndex >= _lines.Count) OnDialogueComplete?.Invoke();
                else ShowLine();
            }
        }

        private void ShowContinueIndicator()
        {
            if (_continueIndicator != null) _continueIndicator.style.display = DisplayStyle.Flex;
        }
       
        private void HideContinueIndicator()
        {
            if (_continueIndicator != null) _continueIndicator.style.display = DisplayStyle.None;
        }
    }
}
