using UnityEngine;

public class SmartFood : MonoBehaviour
{
    // Called in the first frame.
    void Start()
    {
        GetNewPosition();
    }

    /// To spawn Food
    public void GetNewPosition()
    {
        // Keeps drawing positions until the test box, 0.8 units on a side, touches no collider at
        // that spot.
        bool foodSpawned = false;
        // Spawn the food until it can.
        while (foodSpawned == false)
        {
            // Random position in the arena.
            Vector3 FoodSpawn = new Vector3(Random.Range(-8f, 8f), 0.5f, Random.Range(-8f, 8f));
            // Trivial function that says that the food is spawned in a empty space.
            // Checked in the world: the arena's origin plus the local position.
            bool spaceOccupied = Physics.CheckBox(FoodSpawn + this.transform.position - this.transform.localPosition, new Vector3(1, 1, 1) * 0.4f);
            // Spawn food and return a positive result.
            if (spaceOccupied == false)
            {
                // Example: with the parent at (20,0,0), a draw of (3,0.5,-2) tests world
                // (23,0.5,-2) and is stored as local (3,0.5,-2).
                this.transform.localPosition = FoodSpawn;
                foodSpawned = true;
            }
        }
    }
}
