using UnityEngine;
 
public class AnimatedTexture : MonoBehaviour
{
    /// <summary>
    /// defines how many columns are in this sprite sheet
    /// </summary>
    public int colCount = 4;
   
    /// <summary>
    /// defines how many rows are in this sprite sheet
    /// </summary>
    public int rowCount = 4;
   
    /// <summary>
    /// defines the row number where the animation located
    /// </summary>
    public int rowNumber = 0;
 
    /// <summary>
    /// defines the column number where the animation located
    /// </summary>
    public int colNumber = 0;
   
    /// <summary>
    /// defines the total cells count of this animation. can be smaller than col*row count.
    /// </summary>
    public int totalCells = 4;
   
    /// <summary>
    /// defines the frame per second value this animation. higher value means faster animation.
    /// </summary>
    public int fps = 10;
   
    void Update()
    {
        SetSpriteAnimation(colCount, rowCount, rowNumber, colNumber, totalCells, fps);
    }
 
    /// <summary>
    /// Picks the current frame from time and shifts the main texture to that cell of the sheet.
    /// </summary>
    private void SetSpriteAnimation(int colCount, int rowCount, int rowNumber, int colNumber, int totalCells, int fps)
    {
        //Calculate index
        int index = (int)(Time.time * fps) % totalCells;
 
        //Size of every tile
        float sizeX = (1.0f / colCount);
        float sizeY = (1.0f / rowCount);
        Vector2 size = new Vector2(sizeX, sizeY);
       
        int uIndex = index % colCount;
        // Frames run left to right, then wrap to the next row down.
        int vIndex = index / colCount;
 
        // Calculate offset
        float offsetX = (uIndex + colNumber) * size.x;
        // UV Y starts at the bottom, so rows are counted from the top; with 4 rows row 0 sits at
        // offset 0.75.
        float offsetY = (1.0f - size.y) - (vIndex + rowNumber) * size.y;       
        Vector2 offset = new Vector2(offsetX, offsetY);
 
        // Set the parameters in renderer
        Renderer renderer = GetComponent<Renderer>();
        // Accessing material makes a per-renderer copy, so other objects sharing the material are
        // not shifted.
        renderer.material.SetTextureOffset("_MainTex", offset);
        renderer.material.SetTextureScale("_MainTex", size);
 
    }
 
}
