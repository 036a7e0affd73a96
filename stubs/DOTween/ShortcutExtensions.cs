// Stand-in for DOTween's shortcut extensions on Transform, SpriteRenderer and Material.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => Fade(target, () => target.color, color => target.color = color, endValue, duration);

        public static Tweener DOFade(this Material target, float endValue, float duration)
            => Fade(target, () => target.color, color => target.color = color, endValue, duration);

        private static Tweener Fade(object target, Func<Color> get, Action<Color> set, float endValue, float duration)
            => new Tweener(target, duration, () =>
            {
                float from = get().a;
                return t =>
                {
                    var color = get();
                    color.a = Tween.Lerp(from, endValue, t);
                    set(color);
                };
            });

        public static Tweener DOFloat(this Material target, float endValue, int propertyID, float duration)
            => new Tweener(target, duration, () =>
            {
                float from = target.GetFloat(propertyID);
                return t => target.SetFloat(propertyID, Tween.Lerp(from, endValue, t));
            });

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale;
                Vector3 to = new Vector3(endValue, endValue, endValue);
                return t => target.localScale = Tween.Lerp(from, to, t);
            });

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
            => new Tweener(target, duration, () =>
            {
                float from = target.localPosition.z;
                return t =>
                {
                    var position = target.localPosition;
                    position.z = Tween.Lerp(from, endValue, t);
                    target.localPosition = position;
                };
            });

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => new Tweener(target, duration, () =>
            {
                Vector3 from = target.position;
                return t => target.position = Tween.Lerp(from, endValue, t);
            });

        /// <summary>Moves at even speed along straight lines from the start position through the points.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode)
            => new Tweener(target, duration, () =>
            {
                // pathType and pathMode are never read, so the points are always joined by
                // straight segments; DOTween curves the path for PathType.CatmullRom and uses
                // pathMode to set the look-at orientation.
                var points = new Vector3[path.Length + 1];
                points[0] = target.position;
                path.CopyTo(points, 1);
                var lengths = new float[path.Length];
                float total = 0f;
                for (int i = 0; i < lengths.Length; i++)
                {
                    var d = points[i + 1] - points[i];
                    lengths[i] = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
                    total += lengths[i];
                }
                return t =>
                {
                    float distance = t * total;
                    int i = 0;
                    while (i < lengths.Length - 1 && distance > lengths[i])
                    {
                        distance -= lengths[i];
                        i++;
                    }
                    target.position = t == 1f || total <= 0f
                        ? points[points.Length - 1]
                        : Tween.Lerp(points[i], points[i + 1], lengths[i] <= 0f ? 1f : distance / lengths[i]);
                };
            });

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => new Tweener(target, duration, () =>
            {
                Quaternion from = target.rotation;
                return t => target.rotation = t == 1f ? endValue : Slerp(from, endValue, t);
            });

        /// <summary>Shakes the local position by a wobble that dies away (fadeOut), ending at the start.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato,
            float randomness, bool snapping, bool fadeOut, ShakeRandomnessMode randomnessMode)
            => new Tweener(target, duration, () =>
            {
                Vector3 from = target.localPosition;
                // randomness, snapping and randomnessMode are ignored, so each axis follows a
                // smooth sine; DOTween uses randomness to vary the direction of each shake and
                // snapping to round positions to whole numbers.
                var wobble = Wobble(duration, strength, vibrato, fadeOut);
                return t => target.localPosition = from + wobble(t);
            }).SetEase(Ease.Linear);

        /// <summary>Shakes the local rotation by a wobble of Euler angles (degrees) that dies away, ending at the start.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength, int vibrato,
            float randomness, bool fadeOut, ShakeRandomnessMode randomnessMode)
            => new Tweener(target, duration, () =>
            {
                Quaternion from = target.localRotation;
                // randomness and randomnessMode are ignored here too, while DOTween uses them to
                // vary each shake's direction.
                var wobble = Wobble(duration, strength, vibrato, fadeOut);
                return t => target.localRotation = from * Quaternion.Euler(wobble(t));
            }).SetEase(Ease.Linear);

        /// <summary>
        /// There is no complete argument here, unlike DOTween's DOKill, which can first send the
        /// killed tweens to their end values.
        /// </summary>
        public static int DOKill(this Transform target)
            => DOTween.KillTarget(target);

        public static int DOKill(this SpriteRenderer target)
            => DOTween.KillTarget(target);

        public static int DOKill(this Material target)
            => DOTween.KillTarget(target);

        // Each axis swings vibrato times a second, from a phase of its own, as far as strength
        // (shrinking to nothing over the shake with fadeOut); at the end every axis is at rest.
        private static Func<float, Vector3> Wobble(float duration, float strength, int vibrato, bool fadeOut)
        {
            float fullTurn = 2f * (float)Math.PI;
            float totalAngle = fullTurn * vibrato * duration;
            var phase = new Vector3(UnityEngine.Random.Range(0f, fullTurn), UnityEngine.Random.Range(0f, fullTurn), UnityEngine.Random.Range(0f, fullTurn));
            return t =>
            {
                if (t >= 1f) return Vector3.zero;
                float angle = totalAngle * t;
                float size = fadeOut ? strength * (1f - t) : strength;
                return new Vector3((float)Math.Sin(angle + phase.x), (float)Math.Sin(angle + phase.y), (float)Math.Sin(angle + phase.z)) * size;
            };
        }

        private static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = dot < 0f ? -1f : 1f;
            dot *= sign;
            float wa = 1f - t, wb = t * sign;
            if (dot < 0.9995f)
            {
                float angle = (float)Math.Acos(dot);
                float sin = (float)Math.Sin(angle);
                wa = (float)Math.Sin(wa * angle) / sin;
                wb = (float)Math.Sin(t * angle) / sin * sign;
            }
            var q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
            float norm = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / norm, q.y / norm, q.z / norm, q.w / norm);
        }
    }
}
