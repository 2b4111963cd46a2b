/*
 * Editor-only test helpers, run as UnityEvents from Start. They switch the controlled player by
 * name on a timer and push two enemies or two players toward each other to watch collisions. Each
 * test looks up its objects by name with GameObject.Find.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PlayerTests : MonoBehaviour {
    public UnityEvent[] testsToRun;

    public void Start() {
        if (!Application.isEditor)
            return;

        Debug.Log("Running tests...");

        if (Application.isEditor) {
            foreach (UnityEvent test in this.testsToRun) {
                test.Invoke();
            }
        }
    }

    public void ChangePlayerTests() {
        StartCoroutine(ChangePlayerTestsCoroutine());
    }

    IEnumerator ChangePlayerTestsCoroutine() {
        GameManager.Instance.gameScenePlayLevelManager.EnablePlayer("PlayerLeo");

        // These waits use scaled time, so they stretch or stop with Time.timeScale.
        yield return new WaitForSeconds(3);

        GameManager.Instance.gameScenePlayLevelManager.EnablePlayer("PlayerAmy");

        yield return new WaitForSeconds(3);

        GameManager.Instance.gameScenePlayLevelManager.EnablePlayer("PlayerSam");
        yield return null;
    }

    public void TestEnemyCollision() {
        Enemy enemy1 = GameObject.Find("EnemyPrefab1").GetComponent<Enemy>();
        Enemy enemy2 = GameObject.Find("EnemyPrefab2").GetComponent<Enemy>();

        StartCoroutine(TestEnemyCollisionCoroutine(enemy1, enemy2));
    }

    public IEnumerator TestEnemyCollisionCoroutine(Enemy enemy1, Enemy enemy2) {
        print("TEST 1 -------------------");
        // Five runs, with enemy2 starting at x 20 minus the run index (20 down to 16) and both
        // enemies moving to x 10; positions are printed before the move and 1.5 s after it.
        for (int i = 0; i < 5; i++) {
            enemy1.transform.position = new Vector3(0, 0, 0);
            enemy2.transform.position = new Vector3(20 - i, 0, 0);
            print(i + "> " + enemy1.transform.position + ":" + enemy2.transform.position);

            yield return new WaitForSeconds(0.1f);

            enemy1.myMovementScript.moveTo(new Vector3(10, 0, 0), MovementHandler.Movement.right);
            enemy2.myMovementScript.moveTo(new Vector3(10, 0, 0), MovementHandler.Movement.left);
            yield return new WaitForSeconds(1.5f);

            print(i + "= " + enemy1.transform.position + ":" + enemy2.transform.position);
        }
    }

    /// <summary>
    /// Returns an IEnumerator, so it does nothing unless started as a coroutine; each round resets
    /// the bodies to x 0 and 20 and pushes them toward each other with growing force.
    /// </summary>
    public IEnumerator TestPlayerCollision(string player1Name, string player2Name) { 
        Player player1 = GameObject.Find(player1Name).GetComponent<Player>();
        Player player2 = GameObject.Find(player2Name).GetComponent<Player>();

        player1.status = Player.Status.waiting;
        player2.status = Player.Status.waiting;

        player1.transform.position = new Vector3(0, 0, 0);
        player2.transform.position = new Vector3(20, 0, 0);

        player1.GetComponent<Rigidbody>().AddForce(Vector3.right * 2500);
        player2.GetComponent<Rigidbody>().AddForce(Vector3.left * 2500);

        yield return new WaitForSeconds(1);

        player1.transform.position = new Vector3(0, 0, 0);
        player2.transform.position = new Vector3(20, 0, 0);

        player1.GetComponent<Rigidbody>().AddForce(Vector3.right * 3500);
        player2.GetComponent<Rigidbody>().AddForce(Vector3.left * 3500);

        // The last two resets and pushes happen in the same frame with no wait between them, so
        // both push forces are added before the next physics step.
        player1.transform.position = new Vector3(0, 0, 0);
        player2.transform.position = new Vector3(20, 0, 0);

        player1.GetComponent<Rigidbody>().AddForce(Vector3.right * 4500);
        player2.GetComponent<Rigidbody>().AddForce(Vector3.left * 4500);
    }

    public void EnablePlayer(string playerName)
    {
            // Only turns on user movement; unlike the level manager's EnablePlayer, it leaves the
            // camera, audio listener and UI as they are.
            GameObject.Find(playerName).GetComponent<Player>().SetUserMove(true);
    }
}
