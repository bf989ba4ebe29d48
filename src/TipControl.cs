// A part of a tip bubble (plate, arrow, frame) that TipModul shows and hides
public interface TipControl
{
    // 0 = hidden, 1 = fully shown
    void Visibility(float value);
}
