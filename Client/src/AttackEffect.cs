/*
 * Plays a one-off flash: shows the given sprite and scales the color's alpha by a curve on each
 * frame. Leaves the sprite fully transparent at the end. Awake caches the renderer, so it must run
 * before FlashAsync.
 */
using UnityEngine;

public class AttackEffect : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve flashCurve;

    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public async Awaitable FlashAsync(Sprite sprite, Color color)
    {
        // 攻撃アニメの準備
        spriteRenderer.sprite = sprite;
        // The flash lasts until the time of the curve's last keyframe.
        var time = flashCurve.keys[flashCurve.keys.Length - 1].time;

        var elapsedTime = 0f;
        while (elapsedTime < time)
        {
            // フラッシュの点滅を再現
            var alpha = flashCurve.Evaluate(elapsedTime) * color.a;
            // With a curve value of 0.5 and color alpha 0.8, the sprite is drawn at alpha 0.4.
            spriteRenderer.color = new Color(color.r, color.g, color.b, alpha);

            // 時間の加算
            elapsedTime += Time.deltaTime;

            // 1フレーム待機
            await Awaitable.NextFrameAsync();
        }

        // リセット
        spriteRenderer.color = new Color(color.r, color.g, color.b, 0);
    }
}
