/*
 * Reveals a TextMeshPro label one character at a time in a coroutine, playing a print sound until
 * the reveal ends. Play starts the reveal, or completes at once when the object is inactive.
 * Finish cuts the reveal short by showing every character. Both paths end in OnFinish, which stops
 * the sound and fires the stored callback once. IsWritting compares the visible limit with the
 * laid-out character count.
 */
using Questland;
using System.Collections;
using System;
using TMPro;
using UnityEngine;

public class QLTypeWritter : MonoBehaviour
{
	private TMP_Text m_textMeshPro;

	private Action _onFinish;
	private Coroutine _revealRoutine;

	private void Awake()
	{
		m_textMeshPro = GetComponent<TextMeshProUGUI>();
		m_textMeshPro.enableWordWrapping = true;
	}

	public void Play(Action onFinish)
	{
		// Cases what we have to skip the typewriter:
		// 1. NPC dialogue it's not visible
		// 2. NPC dialogue it's playing another dialogue
		if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
		{
			_onFinish = onFinish;
			// The callback is stored and fired straight away, so callers get completion even when
			// no text is revealed.
			OnFinish();
			return;
		}

		_onFinish = onFinish;
		_revealRoutine = StartCoroutine(RevealLetters());
		Audio.PlaySound("dialog_print_text");
	}

	public void Finish()
	{
		if (_revealRoutine != null)
		{
			StopCoroutine(_revealRoutine);
		}

		// Rebuilding the mesh first makes textInfo.characterCount match the current text before it
		// becomes the visible limit.
		m_textMeshPro.ForceMeshUpdate();
		m_textMeshPro.maxVisibleCharacters = m_textMeshPro.textInfo.characterCount;
		m_textMeshPro.ForceMeshUpdate();
		OnFinish();
	}

	public bool IsWritting()
	{
		return m_textMeshPro.maxVisibleCharacters != m_textMeshPro.textInfo.characterCount;
	}

	private IEnumerator RevealLetters()
	{
		m_textMeshPro.ForceMeshUpdate();

		int totalVisibleCharacters = m_textMeshPro.textInfo.characterCount;
		int visibleCount = 0;

		while (visibleCount < totalVisibleCharacters)
		{
			visibleCount += 1;
			m_textMeshPro.maxVisibleCharacters = visibleCount;

			// A real-time wait keeps typing while Time.timeScale is zero; each character takes at
			// least 0.01 s and at least one frame.
			yield return new WaitForSecondsRealtime(0.01f);
		}

		OnFinish();
	}

	private void OnFinish()
	{
		Audio.StopSound("dialog_print_text");

		if (_onFinish != null)
		{
			_onFinish();
			// The callback is cleared after it runs, so a later Finish or coroutine end doesn't
			// fire it twice.
			_onFinish = null;
		}
	}
}
