/*
 * Shows the player's money as a label that counts toward each new amount over half a second
 * instead of jumping, green at zero or above and red below. Before each frame is drawn it reads
 * PlayerState.Money and restarts the count from the figure on screen when the amount has changed.
 * While the shown figure trails the real one, a looping tick-up or tick-down sound plays, and
 * ending a sound only clears its loop flag.
 */
using Halfling;
using Halfling.Audio;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Timing;

namespace ZennoVik.Game.Gui
{
    internal class PlayerMoneyLabel :
        Label
    {
        /// <summary>
        /// Seconds the shown figure takes to travel from _prevMoney to _newMoney.
        /// </summary>
        private const float LERP_DURATION = 0.5f;
        private readonly PlayerState _playerState;

        private int _prevMoney;
        private int _newMoney;

        private Time _prevMoneyTime = Time.MinValue;

        private SoundInstance _tickUpSound;
        private SoundInstance _tickDownSound;

        public PlayerMoneyLabel(PlayerState playerState)
        {
            if (playerState == null) { throw new System.ArgumentNullException("playerState"); }
            _playerState = playerState;

            _prevMoney = playerState.Money;
            _newMoney = playerState.Money;

            Text = playerState.Money.ToMoneyString();

            BeforeFrameDraw += OnBeforeFrameDraw;
        }

        private void OnBeforeFrameDraw(object sender, System.EventArgs e)
        {
            // Fraction of the count window elapsed. For example, counting from 100 to 200 with
            // 0.25 s gone gives 0.5, so the label shows 150; the int cast truncates.
            var lerpT = Mathx.InverseLerp(_prevMoneyTime, _prevMoneyTime + LERP_DURATION, App.Clock.Time);
            var lerpedMoney = (int)Mathx.Lerp(_prevMoney, _newMoney, lerpT);

            if (_playerState.Money != _newMoney)
            {
                // Restart from the value on screen, not from the old target, so a change in
                // mid-count carries on without a jump.
                _prevMoney = lerpedMoney;
                _prevMoneyTime = App.Clock.Time;
                _newMoney = _playerState.Money;
            }
            Text = lerpedMoney.ToMoneyString();
            TextRenderer.Color = (lerpedMoney >= 0 ? Color.Green : Color.Red);

            //Tick sounds depending on if we've gone up or down
            if (_playerState.Money > lerpedMoney)
            {
                PlayTickUpSound();
            }
            else if (_playerState.Money < lerpedMoney)
            {
                PlayTickDownSound();
            }
            else
            {
                StopTickSounds();
            }
        }

        private async void PlayTickUpSound()
        {
            if (_tickDownSound != null)
                _tickDownSound.Loop = false;

            if (_tickUpSound == null)
            {
                _tickUpSound = App.Audio.Play(ZennoVikApp.Rules.Game.GameGui.MoneyTickUpSound, AudioGroups.Interface, loop: true);
                // The field stays set while the sound plays, so the calls made each frame don't
                // start extra copies; once it stops, the field is cleared so the next call can
                // play it again.
                await _tickUpSound.UntilStopped();
                _tickUpSound = null;
            }
        }

        private async void PlayTickDownSound()
        {
            if (_tickUpSound != null)
                _tickUpSound.Loop = false;

            if (_tickDownSound == null)
            {
                _tickDownSound = App.Audio.Play(ZennoVikApp.Rules.Game.GameGui.MoneyTickDownSound, AudioGroups.Interface, loop: true);
                await _tickDownSound.UntilStopped();
                _tickDownSound = null;
            }
        }

        private void StopTickSounds()
        {
            if (_tickDownSound != null)
                _tickDownSound.Loop = false;

            if (_tickUpSound != null)
                _tickUpSound.Loop = false;
        }

    }
}
