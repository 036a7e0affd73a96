/*
 * Keeps a HUD in step with gameplay events. Player health is drawn as a row of binary digits, and
 * the three attack icons flash briefly when their attack events arrive. Event bus subscriptions
 * and the palette-change handler are attached in OnEnable and dropped in OnDisable. Each health
 * update is cached, so a palette change can redraw it and retint the icons with the new colors.
 */
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace _Project.Code.Gameplay.UI.Screens
{
    [RequireComponent(typeof(UIDocument))]
    public class HUDScreen : MonoBehaviour
    {
        /// <summary>
        /// Seconds the active class stays on an icon; FlashIcon converts this to 150 ms for the
        /// scheduler.
        /// </summary>
        private const float AttackHighlightDuration = 0.15f;
        
        private UIDocument _document;
        private Label _hpBinaryLabel;
        
        private VisualElement _attackAndIcon;
        private VisualElement _attackXorIcon;
        private VisualElement _attackNegateIcon;

        private IEventBus _eventBus;
        private IColorService _colorService;

        /// <summary>
        /// The last health values drawn. Both start at 0, so a palette change before any health
        /// event draws an empty label.
        /// </summary>
        private int _cachedHealth;
        private int _cachedMaxHealth;

        private void Awake()
        {
            _document = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            var root = _document.rootVisualElement;
            
            _hpBinaryLabel = root.Q<Label>("hp-binary");
            
            _attackAndIcon = root.Q<VisualElement>("attack-and");
            _attackXorIcon = root.Q<VisualElement>("attack-xor");
            _attackNegateIcon = root.Q<VisualElement>("attack-negate");

            SubscribeToServices();
            // Must run after subscribing, because it needs _colorService, which
            // SubscribeToServices sets.
            ApplyAttackIconColors();
        }

        private void OnDisable()
        {
            UnsubscribeFromServices();
        }

        private void SubscribeToServices()
        {
            if (ServiceLocator.TryGet<IEventBus>(out var eventBus))
            {
                _eventBus = eventBus;
                // this is the subscriber key that Unsubscribe uses to remove these handlers, one
                // event type at a time.
                _eventBus.Subscribe<PlayerHealthChangedEvent>(this, OnHealthChanged);
                _eventBus.Subscribe<AttackAndEvent>(this, _ => FlashIcon(_attackAndIcon));
                _eventBus.Subscribe<AttackXOREvent>(this, _ => FlashIcon(_attackXorIcon));
                _eventBus.Subscribe<AttackNegateEvent>(this, _ => FlashIcon(_attackNegateIcon));
            }

            if (ServiceLocator.TryGet<IColorService>(out var colorService))
            {
                _colorService = colorService;
                _colorService.OnPaletteChanged += OnPaletteChanged;
            }
        }

        private void UnsubscribeFromServices()
        {
            if (_eventBus != null)
            {
                _eventBus.Unsubscribe<PlayerHealthChangedEvent>(this);
                _eventBus.Unsubscribe<AttackAndEvent>(this);
                _eventBus.Unsubscribe<AttackXOREvent>(this);
                _eventBus.Unsubscribe<AttackNegateEvent>(this);
                // Fields are nulled so that a repeated OnDisable, or one after a failed lookup,
                // does nothing.
                _eventBus = null;
            }
            
            if (_colorService != null)
            {
                _colorService.OnPaletteChanged -= OnPaletteChanged;
                _colorService = null;
            }
        }

        private void OnHealthChanged(PlayerHealthChangedEvent e)
        {
            UpdateHealthDisplay(e.CurrentHealth, e.MaxHealth);
        }

        private void OnPaletteChanged()
        {
            UpdateHealthDisplay(_cachedHealth, _cachedMaxHealth);
            ApplyAttackIconColors();
        }

        /// <summary>
        /// Missing health is drawn as leading '0's and remaining health as trailing '1's: 3 of 5
        /// gives 00111. new string throws on a negative count, so current must lie between 0 and
        /// max.
        /// </summary>
        private void UpdateHealthDisplay(int current, int max)
        {
            if (_hpBinaryLabel == null) return;
            
            _cachedHealth = current;
            _cachedMaxHealth = max;
            
            var missingCount = max - current;
            var emptyBits = new string('0', missingCount);
            var filledBits = new string('1', current);
            
            // With a palette, rich-text color tags tint the zeros with the neutral color and the
            // ones with the accent color; without one, plain digits are shown.
            if (_colorService != null)
            {
                Color neutralColor = _colorService.GetColor(ColorRole.Neutral);
                Color accentColor = _colorService.GetColor(ColorRole.Accent);
                
                var neutralHex = ColorUtility.ToHtmlStringRGB(neutralColor);
                var accentHex = ColorUtility.ToHtmlStringRGB(accentColor);
                
                _hpBinaryLabel.text = $"<color=#{neutralHex}>{emptyBits}</color><color=#{accentHex}>{filledBits}</color>";
            } else
            {
                _hpBinaryLabel.text = emptyBits + filledBits;
            }
        }

        private void ApplyAttackIconColors()
        {
            // Only the AND and XOR icons are tinted, with the One and Zero colors; the negate icon
            // keeps its stylesheet look.
            if (_colorService == null) return;
            
            var oneColor = _colorService.GetColor(ColorRole.One);
            var zeroColor = _colorService.GetColor(ColorRole.Zero);

            if (_attackAndIcon != null)
            {
                _attackAndIcon.style.unityBackgroundImageTintColor = oneColor;
            }

            if (_attackXorIcon != null)
            {
                _attackXorIcon.style.unityBackgroundImageTintColor = zeroColor;
            }
        }

        private void FlashIcon(VisualElement icon)
        {
            if (icon == null) return;
            
            icon.AddToClassList("attack-icon--active");
            // The class is removed on the element scheduler after 150 ms, so the
            // attack-icon--active style decides what the flash looks like.
            icon.schedule.Execute(() => icon.RemoveFromClassList("attack-icon--active")).StartingIn((long)(AttackHighlightDuration * 1000));
        }
    }
}
