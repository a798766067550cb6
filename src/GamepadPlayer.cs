/*
 * Per-gamepad player record holding the device, a reusable input state, a colour, a join index, a
 * power level and the enemy AI it currently controls.
 */
using UnityEngine;

public class GamepadPlayer
{
    public LansaTor.InputReader.Device inputDevice;
    public LansaTor.InputState inputState;
    public EnemyAI controllingAI;
    public Color color;
    public int powerLevel;
    public int number;

    public GamepadPlayer(LansaTor.InputReader.Device device, Color color, int number)
    {
        this.color = color;
        inputDevice = device;
        inputState = new LansaTor.InputState();
        this.number = number;
    }
}
