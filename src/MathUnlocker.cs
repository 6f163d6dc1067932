using UnityEngine;

/// <summary>
/// Parental gate: on ShowMessage it opens its window with a sum to solve and numbers on its answer
/// objects, one of them the sum. A tap on the right answer closes it and sends
/// RemoveProtectionMessage with the original sender; a wrong one gives a new sum.
/// </summary>
public class MathUnlocker : MonoBehaviour
{
	public const string ShowMessage = "MathUnlocker.Show";
	public const string RemoveProtectionMessage = "MathUnlocker.RemoveProtection";

	[SerializeField]
	private GameObject _window;
	[SerializeField]
	private TextMesh _question;
	[SerializeField]
	private GameObject[] _answers;
	[SerializeField]
	private int _maxTerm = 9;

	private object _sender;
	private int _rightAnswer;

	protected void OnEnable()
	{
		SceneMessenger.Instance.Subscribe(ShowMessage, Show);
		EasyTouch.On_SimpleTap += OnTap;
	}

	protected void OnDisable()
	{
		SceneMessenger.Instance.Unsubscribe(ShowMessage, Show);
		EasyTouch.On_SimpleTap -= OnTap;
	}

	private void Show(SceneMessage message)
	{
		_sender = message.Sender;
		_window.SetActive(true);
		NewSum();
	}

	private void NewSum()
	{
		int a = Random.Range(1, _maxTerm + 1);
		int b = Random.Range(1, _maxTerm + 1);
		_rightAnswer = a + b;
		_question.text = a + " + " + b + " = ?";
		int rightIndex = Random.Range(0, _answers.Length);
		for (int i = 0; i < _answers.Length; i++)
		{
			// Wrong answers are the sum shifted by a distinct non-zero step.
			int offset = i - rightIndex;
			_answers[i].GetComponentInChildren<TextMesh>().text = (_rightAnswer + offset).ToString();
		}
	}

	private void OnTap(Gesture gesture)
	{
		if (!_window.activeSelf || gesture.pickObject == null)
		{
			return;
		}
		foreach (var answer in _answers)
		{
			if (gesture.pickObject != answer)
			{
				continue;
			}
			if (answer.GetComponentInChildren<TextMesh>().text == _rightAnswer.ToString())
			{
				_window.SetActive(false);
				SceneMessenger.Instance.Send(RemoveProtectionMessage, _sender);
			}
			else
			{
				NewSum();
			}
			return;
		}
	}
}
