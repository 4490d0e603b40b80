using System;
using Characters;

namespace CallaDex.Core
{
    /// <summary>Takes health straight from a character, past shields and damage handlers.</summary>
    public static class SafeHealthHelper
    {
        /// <summary>
        /// Lowers the character's current health by amount. With keepAlive the character is left
        /// with at least 1 health, so the cost can never kill; without it the loss can.
        /// </summary>
        public static void TakeHealth(Character character, double amount, bool keepAlive)
        {
            if (character == null || character.health == null || character.health.dead || amount <= 0) return;
            double after = character.health.currentHealth - amount;
            if (keepAlive)
            {
                after = Math.Max(1.0, after);
            }
            character.health.currentHealth = Math.Max(0.0, after);
        }
    }
}
